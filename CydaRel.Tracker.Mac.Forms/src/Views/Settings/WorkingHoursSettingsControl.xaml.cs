/*
 * Builds the working-hours settings view in code as a fixed-size white panel. Its root grid layers
 * a scrolling ten-row content grid over a "no data" label, and both are bound to
 * WorkingHoursDataVisibility, the label through an inverting converter, so only one shows. Each of
 * five sections puts a header row from CreateSectionHeader above a bound list whose item template
 * gets that list and its enclosing containers. Styles and the converter are looked up by key
 * through FindResource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
    public partial class WorkingHoursSettingsControl : ContentView, IWorkingHoursSettingsControl
    {
        /// <summary>
        /// Sections use paired rows: header at an even row n, list grid at n+1, so the ten auto
        /// rows fit exactly five sections.
        /// </summary>
        private void InitializeComponent()
        {
            HeightRequest = 450d;
            WidthRequest = 600d;
            BackgroundColor = Color.White;

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                Margin = new Thickness(0d, 0d, 0d, 20d)
            };

            var contentGrid = new Grid();
            contentGrid.SetBinding(VisualElement.IsVisibleProperty, "WorkingHoursDataVisibility");
            for (int row = 0; row < 10; row++)
            {
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Tracking hours
            contentGrid.Children.Add(CreateSectionHeader(0, "workinghoursgreenborderclock.png", "Tracking hours"));

            var trackingHoursGrid = new Grid { Margin = new Thickness(-20d, 0d, 0d, 0d) };
            Grid.SetRow(trackingHoursGrid, 1);
            trackingHoursGrid.SetBinding(VisualElement.HeightRequestProperty, "TrackingHoursListHeight");

            TrackingHoursList = new ListView();
            TrackingHoursList.StyleId = "TrackingHoursList";
            TrackingHoursList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "WorkingHoursMessagesList");
            TrackingHoursList.SetBinding(VisualElement.HeightRequestProperty, "TrackingHoursListHeight");
            TrackingHoursList.Style = (Style)FindResource("WorkHoursListViewStyle");
            var trackingHoursTemplate = new TrackingHoursItemTemplate
            {
                root = this,
                parentValues = new object[] { TrackingHoursList, trackingHoursGrid, contentGrid, scrollView, rootGrid, this }
            };
            TrackingHoursList.ItemTemplate = new DataTemplate(trackingHoursTemplate.LoadDataTemplate);
            trackingHoursGrid.Children.Add(TrackingHoursList);
            contentGrid.Children.Add(trackingHoursGrid);

            // Working hours
            contentGrid.Children.Add(CreateSectionHeader(2, "greenbordercalender.png", "Working hours"));

            var workingHoursGrid = new Grid { Margin = new Thickness(-20d, 0d, 0d, 0d) };
            Grid.SetRow(workingHoursGrid, 3);
            workingHoursGrid.SetBinding(VisualElement.HeightRequestProperty, "WorkingHoursListHeight");
            workingHoursGrid.Style = (Style)FindResource("WorkingHoursListTotalGridStyle");

            WorkingHoursList = new ListView();
            WorkingHoursList.StyleId = "WorkingHoursList";
            WorkingHoursList.Style = (Style)FindResource("WorkHoursListViewStyle");
            WorkingHoursList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ShiftWorkingHoursMessagesList");
            WorkingHoursList.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            var workingHoursTemplate = new WorkingHoursItemTemplate
            {
                root = this,
                parentValues = new object[] { WorkingHoursList, workingHoursGrid, contentGrid, scrollView, rootGrid, this }
            };
            WorkingHoursList.ItemTemplate = new DataTemplate(workingHoursTemplate.LoadDataTemplate);
            workingHoursGrid.Children.Add(WorkingHoursList);
            contentGrid.Children.Add(workingHoursGrid);

            // Late allowance
            contentGrid.Children.Add(CreateSectionHeader(4, "reversegreenborderclock.png", "Late Allowance"));

            var latesGrid = new Grid();
            Grid.SetRow(latesGrid, 5);
            latesGrid.Style = (Style)FindResource("WorkingHoursListTotalGridStyle");

            LatesList = new ListView();
            LatesList.StyleId = "LatesList";
            LatesList.Style = (Style)FindResource("WorkHoursListViewStyle");
            LatesList.Margin = new Thickness(-20d, 0d, 0d, 0d);
            LatesList.SetBinding(VisualElement.HeightRequestProperty, "LatesListHeight");
            LatesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "LateMessagesList");
            LatesList.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            var latesTemplate = new LatesItemTemplate
            {
                root = this,
                parentValues = new object[] { LatesList, latesGrid, contentGrid, scrollView, rootGrid, this }
            };
            LatesList.ItemTemplate = new DataTemplate(latesTemplate.LoadDataTemplate);
            latesGrid.Children.Add(LatesList);
            contentGrid.Children.Add(latesGrid);

            // Fixed breaks
            contentGrid.Children.Add(CreateSectionHeader(6, "greenbordertimer.png", "Fixed Breaks"));

            var breaksGrid = new Grid();
            Grid.SetRow(breaksGrid, 7);
            breaksGrid.Style = (Style)FindResource("WorkingHoursListTotalGridStyle");

            BreaksList = new ListView();
            BreaksList.StyleId = "BreaksList";
            BreaksList.Margin = new Thickness(-20d, 0d, 0d, 0d);
            BreaksList.SetBinding(VisualElement.HeightRequestProperty, "BreaksListHeight");
            BreaksList.Style = (Style)FindResource("WorkHoursListViewStyle");
            BreaksList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "BreaksMessagesList");
            BreaksList.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            var breaksTemplate = new BreaksItemTemplate
            {
                root = this,
                parentValues = new object[] { BreaksList, breaksGrid, contentGrid, scrollView, rootGrid, this }
            };
            BreaksList.ItemTemplate = new DataTemplate(breaksTemplate.LoadDataTemplate);
            breaksGrid.Children.Add(BreaksList);
            contentGrid.Children.Add(breaksGrid);

            // Exceptions
            contentGrid.Children.Add(CreateSectionHeader(8, "greenborderreminder.png", "Exceptions"));

            var exceptionsGrid = new Grid();
            Grid.SetRow(exceptionsGrid, 9);
            exceptionsGrid.Style = (Style)FindResource("WorkingHoursListTotalGridStyle");

            ExceptionsMessagesList = new ListView();
            ExceptionsMessagesList.StyleId = "ExceptionsMessagesList";
            ExceptionsMessagesList.Style = (Style)FindResource("WorkHoursListViewStyle");
            ExceptionsMessagesList.Margin = new Thickness(-20d, 0d, 0d, 0d);
            ExceptionsMessagesList.SetBinding(VisualElement.HeightRequestProperty, "ExceptionsListHeight");
            ExceptionsMessagesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ExceptionsMessagesList");
            ExceptionsMessagesList.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            var exceptionsTemplate = new ExceptionsItemTemplate
            {
                root = this,
                parentValues = new object[] { ExceptionsMessagesList, exceptionsGrid, contentGrid, scrollView, rootGrid, this }
            };
            ExceptionsMessagesList.ItemTemplate = new DataTemplate(exceptionsTemplate.LoadDataTemplate);
            exceptionsGrid.Children.Add(ExceptionsMessagesList);
            contentGrid.Children.Add(exceptionsGrid);

            scrollView.Content = contentGrid;
            rootGrid.Children.Add(scrollView);

            // Shown when no shift data is available
            var noDataGrid = new Grid();
            var noDataLabel = new Label
            {
                Style = (Style)FindResource("WorkingHoursNoDataMessageStyle"),
                Text = "Shift details are not available"
            };
            noDataLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("WorkingHoursDataVisibility", converter: (IValueConverter)FindResource("InvertedBooleanConverter")));
            noDataGrid.Children.Add(noDataLabel);
            rootGrid.Children.Add(noDataGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Places a styled frame at the given grid row, holding the icon and title side by side in
        /// column 0.
        /// </summary>
        private Frame CreateSectionHeader(int row, string imageSource, string title)
        {
            var headerFrame = new Frame
            {
                Style = (Style)FindResource("WorkingHoursListHeaderFrameStyle")
            };
            Grid.SetRow(headerFrame, row);

            var headerGrid = new Grid();

            var headerStack = new StackLayout
            {
                Style = (Style)FindResource("WorkingHoursListDaysHeaderStackLayoutStyle")
            };
            Grid.SetColumn(headerStack, 0);

            var headerImage = new Image
            {
                Style = (Style)FindResource("WorkingHoursControlImageStyle"),
                Source = ImageSource.FromFile(imageSource)
            };
            headerStack.Children.Add(headerImage);

            var headerLabel = new Label
            {
                Style = (Style)FindResource("WorkingHoursControlDaysHeaderLabelStyle"),
                Text = title
            };
            headerStack.Children.Add(headerLabel);

            headerGrid.Children.Add(headerStack);
            headerFrame.Content = headerGrid;
            return headerFrame;
        }

        /// <summary>
        /// Checks this control's resources before the application's; a key found in neither yields
        /// null, which the callers' casts pass through as null.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
