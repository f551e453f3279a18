using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using AppKit;
using CydaRel.Tracker.Mac;
using Foundation;
using Stubs.TrackerServer;
using Unity;
using Xamarin.Forms;
using Xunit;

namespace MacForms.Tests
{
    /// <summary>
    /// Test helper: the tracker server stand-in on a free loopback port, the settings pointing at
    /// it with the data folder in a temporary directory, and the Mac app started once by its own
    /// AppDelegate (so the views are the ones the start builds).
    /// </summary>
    public class MacAppFixture : IAsyncLifetime
    {
        public TrackerServer Server { get; private set; }

        public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "macforms-tests-" + Guid.NewGuid().ToString("N"));

        public IUnityContainer Container => ApplicationUnityConfig.UnityContainer;

        public IInMemoryDb InMemoryDb => Container.Resolve<IInMemoryDb>();

        public Page MainPage => Application.Current.MainPage;

        public async Task InitializeAsync()
        {
            Server = await TrackerServer.StartAsync();
            Environment.SetEnvironmentVariable(ConfigManager.ApiUrlVariable, Server.Url);
            Environment.SetEnvironmentVariable(ConfigManager.DataPathVariable, DataPath);
            // As NSApplication.Main does: the launch runs on the AppKit main thread.
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
                new AppDelegate().DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification")));
        }

        public Task DisposeAsync() => Server.StopAsync();

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>The elements under root (itself included), depth first.</summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                foreach (var element in Descendants(child))
                {
                    yield return element;
                }
            }
        }

        public T Find<T>(Element root = null) where T : Element => Descendants(root ?? MainPage).OfType<T>().First();

        /// <summary>The first element of type T under root whose text (label, span, button, entry) is the given one.</summary>
        public static T WithText<T>(Element root, string text) where T : Element =>
            Descendants(root).OfType<T>().First(e => e switch
            {
                Label label => label.Text == text,
                Button button => button.Text == text,
                _ => false
            });

        /// <summary>Taps the view as the platform would: each of its tap recognizers runs its command and Tapped.</summary>
        public static void Tap(View view) => Tap(view.GestureRecognizers, view);

        /// <summary>Taps a span of a label's formatted text.</summary>
        public static void Tap(Span span) => Tap(span.GestureRecognizers, null);

        private static void Tap(IList<IGestureRecognizer> recognizers, View view)
        {
            foreach (var recognizer in recognizers.OfType<TapGestureRecognizer>())
            {
                recognizer.SendTapped(view);
            }
        }

        public static void Click(Button button) => ((IButtonController)button).SendClicked();

        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }
    }

    [CollectionDefinition("mac app")]
    public class MacAppCollection : ICollectionFixture<MacAppFixture>
    {
    }
}
