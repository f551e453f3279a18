/*
 * Loads the control's XAML at runtime, attaches the named list views to fields, and builds the
 * cell template for message rows. CreateMessageTemplate hands CreateMessageCell to a DataTemplate,
 * so each row gets its own grid with one label bound to the item's Message property, styled
 * through GetSummaryLabelStyle.
 */
using Xamarin.Forms;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
	public partial class WorkingHoursSettingsControl : ContentView, IWorkingHoursSettingsControl
	{
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(WorkingHoursSettingsControl));
            // FindByName returns null for a name the XAML lacks, so these lookups must follow
            // LoadFromXaml.
            TrackingHoursList = this.FindByName<ListView>("TrackingHoursList");
            WorkingHoursList = this.FindByName<ListView>("WorkingHoursList");
            LatesList = this.FindByName<ListView>("LatesList");
            BreaksList = this.FindByName<ListView>("BreaksList");
            ExceptionsMessagesList = this.FindByName<ListView>("ExceptionsMessagesList");
        }

        private DataTemplate CreateMessageTemplate()
        {
            // Passing the factory rather than a built cell makes the template create new views for
            // each cell.
            return new DataTemplate(CreateMessageCell);
        }

        private ViewCell CreateMessageCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(15, 0, 0, 0)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var label = new Label();
            label.SetBinding(Label.TextProperty, "Message");
            label.TextColor = Color.Black;
            label.FontSize = 13;
            label.HeightRequest = 30;
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            label.HorizontalTextAlignment = TextAlignment.Start;
            label.VerticalOptions = LayoutOptions.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            // A null style leaves the label with only the values set above.
            label.Style = GetSummaryLabelStyle();

            grid.Children.Add(label);

            return new ViewCell
            {
                View = grid
            };
        }

        private Style GetSummaryLabelStyle()
        {
            object style;
            // The control's own resources win over the application's; a non-Style value under this
            // key gives null through the as cast instead of throwing.
            if (Resources != null && Resources.TryGetValue("SummaryLabelStyle", out style))
            {
                return style as Style;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue("SummaryLabelStyle", out style))
            {
                return style as Style;
            }
            return null;
        }
    }
}
