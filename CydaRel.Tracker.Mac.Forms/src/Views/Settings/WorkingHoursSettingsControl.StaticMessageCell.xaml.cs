/*
 * Builds in code the list cell that shows a bound message for the working hours settings control.
 * The cell is a single-column grid holding one styled label. It keeps no data of its own; the
 * label text comes from the Message property of whatever item the list assigns as binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
    /// <summary>
    /// Representation of working hours settings control.
    /// </summary>
    public partial class WorkingHoursSettingsControl : ContentView, Core.ViewComponent.Interfaces.Views.IWorkingHoursSettingsControl
    {
        /// <summary>
        /// Creates the list cell that shows a working hours message.
        /// </summary>
        private static object CreateMessageCell()
        {
            // The 15-unit left margin indents the message from the cell edge, with no margin on
            // the other sides.
            var grid = new Grid
            {
                Margin = new Thickness(15, 0, 0, 0)
            };
            // A single star-sized column lets the label take the full cell width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var label = new Label();
            // The binding is by property name, so it resolves against each item's binding context
            // when the list sets it.
            label.SetBinding(Label.TextProperty, "Message");
            label.TextColor = Color.Black;
            label.FontSize = 13;
            label.HeightRequest = 30;
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            label.HorizontalTextAlignment = TextAlignment.Start;
            label.VerticalOptions = LayoutOptions.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            // The style is looked up by key at runtime and follows later changes to that resource.
            // Properties set directly above take precedence over the style's values.
            label.SetDynamicResource(VisualElement.StyleProperty, "SummaryLabelStyle");
            grid.Children.Add(label);

            return new ViewCell { View = grid };
        }
    }
}
