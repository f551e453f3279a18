/*
 * Builds a Xamarin.Forms cell template that shows each item's bound message text, styled by
 * looking up a resource key first on this control and its ancestors, then on the application.
 */
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkingHoursSettingsControl : ContentView, IWorkingHoursSettingsControl
    {
        private DataTemplate CreateMessageCellTemplate()
        {
            // The factory runs once per created cell, so every row gets its own grid and label
            // instead of sharing instances.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(15d, 0d, 0d, 0d)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var label = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 13d,
                    HeightRequest = 30d,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The binding resolves against each row's binding context, so items need a
                // property named Message.
                label.SetBinding(Label.TextProperty, "Message");
                // A missing key leaves the style null; the properties set above are local values
                // and override matching style setters anyway.
                label.Style = FindStaticResource("SummaryLabelStyle") as Style;

                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }

        private object FindStaticResource(string key)
        {
            // The nearest element holding the key wins, so a control-level resource shadows one
            // defined on a parent page.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            // Returning null here lets callers cast with as without throwing.
            return null;
        }
    }
}
