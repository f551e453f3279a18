/*
 * Builds the tracker's pause/resume panel in code. The panel has a status banner, the usage view
 * with pause and resume images, a set of pause and finish option boards, and several overlay
 * panels. Every dynamic property is bound by a path string, so the bindings take effect once the
 * constructor assigns the BindingContext. Static helpers build the repeated pieces, and
 * FindResource pulls styles and converters from the application resources.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PauseOrResumeControl: ContentView, IPauseOrResumeControl
	{
        private Grid UsageTimeGrid;
        private Frame PauseTimeBorder;
        private Grid PauseOptionsGrid;

		public PauseOrResumeControl ()
		{
			InitializeComponent ();
			// The bindings built below read the tracking view model, as the left-out PauseOrResumeControl.xaml.cs set it.
			BindingContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
		}

        /// <summary>
        /// Children with no Grid.SetRow call sit in row 0. Of the pieces below, the seven overlays
        /// stack in rows 1–2 of contentGrid and draw above the usage and pause-option rows, each
        /// shown only while its flag is true.
        /// </summary>
        private void InitializeComponent()
        {
            var statusLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSize = 30
            };
            statusLabel.SetBinding(Label.TextProperty, "InMemoryDb.StatusCounterProvider.CurrentStatusDisplay");

            var statusGrid = new Grid();
            statusGrid.SetBinding(VisualElement.BackgroundProperty, "InMemoryDb.CurrentStatusCheckingColor");
            statusGrid.Children.Add(statusLabel);

            var statusFrame = new Frame
            {
                Margin = new Thickness(0),
                CornerRadius = 0,
                HasShadow = false,
                Padding = new Thickness(1),
                Content = statusGrid
            };
            Grid.SetRow(statusFrame, 0);
            statusFrame.SetBinding(Frame.BorderColorProperty, "InMemoryDb.CurrentStatusCheckingColor");
            statusFrame.SetBinding(VisualElement.BackgroundColorProperty, "InMemoryDb.CurrentStatusCheckingColor");

            UsageTimeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 200,
                Margin = new Thickness(10, 20)
            };
            Grid.SetColumn(UsageTimeGrid, 0);
            Grid.SetColumnSpan(UsageTimeGrid, 2);
            UsageTimeGrid.Children.Add(new TrackerUsageViewControl());

            var hiddenWithoutSummary = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("InMemoryDb.TimeSummaryAppEntity"),
                Value = null
            };
            hiddenWithoutSummary.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });

            var commandGridStyle = new Style(typeof(Grid));
            commandGridStyle.Triggers.Add(hiddenWithoutSummary);
            commandGridStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            commandGridStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            commandGridStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 10) });

            var commandGrid = new Grid
            {
                Margin = new Thickness(0, 70, 30, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Style = commandGridStyle
            };
            Grid.SetColumn(commandGrid, 1);
            commandGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("InMemoryDb.IsTrackerTransitionInProgress", converter: FindResource<IValueConverter>("InvertedBooleanToVisibilityConverter")));
            commandGrid.Children.Add(CreateCommandImage("resume3d.png", "AbilityToResume", "ResumeCommand"));
            commandGrid.Children.Add(CreateCommandImage("pause3d.png", "AbilityToPause", "PauseCommand"));

            var transitionIndicator = new ActivityIndicator
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 70, 30, 0)
            };
            Grid.SetColumn(transitionIndicator, 1);
            transitionIndicator.SetBinding(VisualElement.IsVisibleProperty, "InMemoryDb.IsTrackerTransitionInProgress");
            transitionIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "InMemoryDb.IsTrackerTransitionInProgress");

            var usageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            usageGrid.Children.Add(UsageTimeGrid);
            usageGrid.Children.Add(commandGrid);
            usageGrid.Children.Add(transitionIndicator);

            var usageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 175
            };
            Grid.SetRow(usageStack, 1);
            usageStack.Children.Add(usageGrid);

            var resumeAfterLabel = new Label
            {
                Style = FindResource<Style>("PauseOptionTextBlockStyle"),
                Text = "Resume CydaRel after...."
            };
            Grid.SetRow(resumeAfterLabel, 0);
            resumeAfterLabel.SetBinding(VisualElement.IsVisibleProperty, "EligibleForAutoResume");

            var pauseOptionsStack = new StackLayout { Style = FindResource<Style>("PauseOptionsStackPanelStyle") };
            Grid.SetRow(pauseOptionsStack, 1);
            pauseOptionsStack.Children.Add(CreatePauseOption("EligibleForAutoResume", "PauseOptionsBoardStyle",
                "ResumeAfterAPeriodCommand15MinsActive", "ResumeAfterAPeriodCommand", "15",
                "PhoneCall.png", "15 minutes", "InMemoryDb.TimeBreakDetailsAppEntity.BreakInDisplayTimeWithoutLabel"));
            pauseOptionsStack.Children.Add(CreatePauseOption("EligibleForAutoResume", "PauseOptionsBoardStyle",
                "ResumeAfterAPeriodCommand30MinsActive", "ResumeAfterAPeriodCommand", "30",
                "break.png", "30 minutes", "InMemoryDb.TimeBreakDetailsAppEntity.BreakInDisplayTimeWithoutLabel"));
            pauseOptionsStack.Children.Add(CreatePauseOption("AbilityToFinish", "PauseOptionsBoardStyle",
                "ResumeAfterAPeriodCommandActive", "TakeBreakCommand", null,
                "RestaurantMenuIcon.png", "Long break", "InMemoryDb.TimeBreakDetailsAppEntity.BreakInDisplayTimeWithoutLabel"));
            pauseOptionsStack.Children.Add(CreatePauseOption("AbilityToFinish", "FinishOptionsBoardStyle",
                "FinishCommandActive", "FinishCommand", null,
                "Finish.png", "Finish", "InMemoryDb.TimeSummaryAppEntity.FinishTimeWithoutLabel"));

            var pauseTimeGrid = new Grid
            {
                Margin = new Thickness(0),
                WidthRequest = 600,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            pauseTimeGrid.Children.Add(resumeAfterLabel);
            pauseTimeGrid.Children.Add(pauseOptionsStack);

            PauseTimeBorder = new Frame
            {
                Margin = new Thickness(0),
                HasShadow = false,
                Content = pauseTimeGrid
            };
            PauseTimeBorder.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("InMemoryDb.IsTrackerTransitionInProgress", converter: FindResource<IValueConverter>("InvertedBooleanConverter")));

            PauseOptionsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            PauseOptionsGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("InMemoryDb.TrackingInProgress", converter: FindResource<IValueConverter>("InMemoryToWorkingVisibilityConverter")));
            PauseOptionsGrid.Children.Add(PauseTimeBorder);

            var pauseOptionsRow = new Grid();
            Grid.SetRow(pauseOptionsRow, 2);
            pauseOptionsRow.Children.Add(PauseOptionsGrid);

            var moreOptionsOverlay = CreateOverlay("AreMoreOptionsVisible", new MoreOptionsControl());
            moreOptionsOverlay.VerticalOptions = LayoutOptions.Center;

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            contentGrid.Children.Add(statusFrame);
            contentGrid.Children.Add(usageStack);
            contentGrid.Children.Add(pauseOptionsRow);
            contentGrid.Children.Add(CreateOverlay("IsSettingsVisible", new WorkingHoursSettingsControl()));
            contentGrid.Children.Add(CreateOverlay("AreBreakOptionsVisible", new BreakOptionsControl()));
            contentGrid.Children.Add(CreateOverlay("IsMyActivityVisible", new MyActivityControl()));
            contentGrid.Children.Add(CreateOverlay("IsSummaryVisible", new TimeSummaryControl()));
            contentGrid.Children.Add(CreateOverlay("IsAppSummaryDetailsVisible", new AppSummaryViewControl()));
            contentGrid.Children.Add(CreateOverlay("IsEventsVisible", new TimeEventsControl()));
            contentGrid.Children.Add(moreOptionsOverlay);

            var statusBorder = new Frame
            {
                Style = FindResource<Style>("StatusRepresentationBorderStyle"),
                Padding = new Thickness(0),
                Content = contentGrid
            };
            statusBorder.SetBinding(Frame.BorderColorProperty, "InMemoryDb.CurrentStatusCheckingColor");

            var loginStack = new StackLayout { Style = FindResource<Style>("LoginStackPanelStyle") };
            loginStack.Children.Add(statusBorder);

            var rootGrid = new Grid
            {
                Margin = new Thickness(5),
                Background = new SolidColorBrush(Color.White)
            };
            rootGrid.Children.Add(loginStack);

            Content = rootGrid;
        }

        private static Image CreateCommandImage(string source, string visibilityPath, string commandPath)
        {
            var image = new Image
            {
                Source = source,
                Style = FindResource<Style>("PauseOrResumeOptionImageStyle")
            };
            image.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            var tap = new TapGestureRecognizer();
            // The recognizer is never given its own BindingContext, so commandPath resolves
            // against the image it is added to.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            image.GestureRecognizers.Add(tap);

            return image;
        }

        private static Frame CreatePauseOption(string visibilityPath, string boardStyleKey, string activePath,
            string commandPath, string commandParameter, string imageSource, string text, string detailPath)
        {
            var image = new Image
            {
                Source = imageSource,
                Style = FindResource<Style>("PauseOptionsImageStyle")
            };

            var titleLabel = new Label
            {
                Text = text,
                Style = FindResource<Style>("PauseOptionsTextStyle")
            };

            var detailLabel = new Label { Style = FindResource<Style>("PauseOptionsTextStyle") };
            detailLabel.SetBinding(Label.TextProperty, detailPath);
            // The detail text, such as the break time, is shown only while the option's active
            // flag is true.
            detailLabel.SetBinding(VisualElement.IsVisibleProperty, activePath);

            var innerStack = new StackLayout { Style = FindResource<Style>("PauseOptionInnerStackPanelStyle") };
            innerStack.Children.Add(image);
            innerStack.Children.Add(titleLabel);
            innerStack.Children.Add(detailLabel);

            var board = new Frame
            {
                Style = FindResource<Style>(boardStyleKey),
                Content = innerStack
            };
            board.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);

            // While the active flag matches True, this trigger turns the board red, marking the
            // option that is running.
            var activeTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding(activePath),
                Value = "True"
            };
            activeTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red });
            board.Triggers.Add(activeTrigger);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // Only the 15- and 30-minute boards send a parameter, and it is the string "15" or
            // "30", not a number. The long-break and finish boards leave CommandParameter unset.
            if (commandParameter != null)
            {
                tap.CommandParameter = commandParameter;
            }
            board.GestureRecognizers.Add(tap);

            return board;
        }

        private static Grid CreateOverlay(string visibilityPath, View content)
        {
            var overlay = new Grid();
            // Spanning rows 1–2 makes the overlay cover the usage and pause-option rows while
            // leaving the status banner in row 0 visible.
            Grid.SetRow(overlay, 1);
            Grid.SetRowSpan(overlay, 2);
            overlay.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            overlay.Children.Add(content);
            return overlay;
        }

        /// <summary>
        /// Returns null when there is no current Application, the key is missing, or the value is
        /// not a T. Callers assign that null straight to Style or to a binding converter.
        /// </summary>
        private static T FindResource<T>(string key) where T : class
        {
            var resources = Application.Current?.Resources;
            if (resources != null && resources.TryGetValue(key, out var value))
            {
                return value as T;
            }
            return null;
        }
	}
}
