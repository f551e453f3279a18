using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using Xunit;
using Tests.Shared;

namespace Windows.Tests
{
    // One collection with TaskTrackerTests: both register into the one shared container.
    [Collection(nameof(ApplicationUnityConfig))]
    public class WindowsPagesTests
    {
        [Fact]
        public void EachPageResolvesItsViewModelFromTheSharedRegistration()
        {
            // Each run gets a new folder under the temp path, so no configuration from an earlier
            // run reaches the view models. The IsOnTrail check below depends on that.
            Environment.SetEnvironmentVariable(ConfigManager.DataPathVariable, Path.Combine(Path.GetTempPath(), "winpages-" + Guid.NewGuid().ToString("N")));
            var container = ApplicationUnityConfig.UnityContainer;
            // The container is static and shared, so these fakes and the registrations below stay
            // in place for the other tests in the collection.
            container.RegisterInstance(Fake.Of<ILoggingManager>());
            container.RegisterInstance(Fake.Of<IApiLogger>());
            ApplicationUnityConfig.RegisterServerComponents();
            ApplicationUnityConfig.RegisterViewComponents();

            // The view models the 009 pages' constructors resolve.
            Assert.IsType<PlayStoreViewModel>(container.Resolve<IPlayStoreViewModel>());
            Assert.IsType<CydaRelSyncViewModel>(container.Resolve<ICydaRelSyncViewModel>());
            Assert.IsType<AppSummaryViewModel>(container.Resolve<IAppSummaryViewModel>());
            Assert.IsType<TrackerInteractiveViewModel>(container.Resolve<ITrackerInteractiveViewModel>());
            Assert.IsType<UserBreaksViewModel>(container.Resolve<IUserBreaksViewModel>());
            Assert.IsType<WorkingHoursViewModel>(container.Resolve<IWorkingHoursViewModel>());
            Assert.IsType<UserNotificationViewModel>(container.Resolve<IUserNotificationViewModel>());
            // No configuration is held yet: the subscription page shows the subscription text.
            Assert.False(container.Resolve<ICydaRelSyncViewModel>().IsOnTrail);
        }

        [Fact]
        public void EachWorkingHoursListShowsItsMessagesThroughTheItemTemplate()
        {
            var db = new InMemoryDb
            {
                TrackerConfigFromServer = new TrackerConfigFromServerModel
                {
                    WorkHours = new List<WorkingHoursModel>
                    {
                        new WorkingHoursModel
                        {
                            // DayOfWeekEnum 1 appears as Monday in the expected text.
                            DayOfWeekEnum = 1, IsWorkingDay = true, MinWorkingHours = 8, TimeZoneShortName = "UTC",
                            WorkStartTime = TimeSpan.FromHours(9), WorkEndTime = TimeSpan.FromHours(17)
                        }
                    }
                }
            };
            var viewModel = new WorkingHoursViewModel(db);

            XNamespace wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // The file is read from the working folder, so the XAML has to be copied next to the
            // test binaries.
            var page = XDocument.Load("TaskTrackerWorkingHoursControl.xaml");
            // Every DataTemplate needs a unique x:Key, because ToDictionary throws on a missing or
            // repeated key.
            var templates = page.Descendants(wpf + "DataTemplate").ToDictionary(t => (string)t.Attribute(x + "Key"));
            var shown = page.Descendants(wpf + "ItemsControl").SelectMany(list =>
            {
                // ItemTemplate holds "{StaticResource Key}", so the same parse gives the template
                // key.
                var template = templates[BindingPath(list, "ItemTemplate")];
                return ((IEnumerable)Read(viewModel, BindingPath(list, "ItemsSource"))).Cast<object>()
                    .Select(item => string.Concat(template.Descendants(wpf + "TextBlock").Select(text => Read(item, BindingPath(text, "Text")))));
            });

            // There is one line per item, with the lists in XAML order: first the hours range,
            // then the minimum hours.
            Assert.Equal(new[] { "Monday: 09:00 - 17:00 (UTC)", "Monday: 8 hours" }, shown);
        }

        /// <summary>
        /// The binding path or resource key of an attribute: "{Binding Message}" gives Message.
        /// </summary>
        private static string BindingPath(XElement element, string attribute)
        {
            // Only the plain two-word form parses: "{Binding Message, Mode=OneWay}" would give
            // "Message,". A missing attribute throws here.
            return ((string)element.Attribute(attribute)).Trim('{', '}').Split(' ')[1];
        }

        private static object Read(object source, string property)
        {
            // A property that isn't public on the runtime type gives a null PropertyInfo and
            // throws.
            return source.GetType().GetProperty(property).GetValue(source);
        }
    }
}
