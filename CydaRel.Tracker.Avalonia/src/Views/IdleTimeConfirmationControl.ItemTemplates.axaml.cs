using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class IdleTimeConfirmationControl : UserControl, IIdleTimeConfirmationControl
    {
        /// <summary>
        /// Controls are built per item and bind by property name against the item as data context,
        /// so any object exposing BreakReason and ImagePath (a break reason) fits.
        /// </summary>
        private FuncDataTemplate<object> CreateIconItemTemplate()
        {
            return new FuncDataTemplate<object>((item, scope) =>
            {
                var panel = new StackPanel { Orientation = Orientation.Horizontal };

                var image = new Image();
                panel.Children.Add(image);
                // The converter is looked up in this control's resources each time an item is
                // built, turning the ImagePath text into the image source.
                image.Bind(Image.SourceProperty, new Binding("ImagePath")
                {
                    Converter = this.FindResource("StringToBitmapConverter") as IValueConverter
                });
                // A fixed 16x16 size keeps rows even whatever the bitmap's size.
                image.Width = 16d;
                image.Height = 16d;
                image.Margin = new Thickness(2d, 2d, 5d, 2d);

                var text = new TextBlock();
                panel.Children.Add(text);
                text.Bind(TextBlock.TextProperty, new Binding("BreakReason"));

                return panel;
            });
        }

        private FuncDataTemplate<object> CreateTextItemTemplate()
        {
            return new FuncDataTemplate<object>((item, scope) =>
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding("Name"));
                return text;
            });
        }
    }
}
