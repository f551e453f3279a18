/*
 * Binding converter that turns a boolean flag into a background colour. True gives one fixed hex
 * colour, and false or null gives transparent.
 */
using System;
using Xamarin.Forms;
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    /// <summary>
    /// Boolean TO idle background converter.
    /// </summary>
    public class BooleanToIdleBackgroundConverter: IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The null check comes before the unboxing cast, so an unset binding falls through to
            // transparent.
            if(value != null && (bool)value)
            {
                return Color.FromHex("#FDFD96");
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter is one-way, so any value pushed back from the view becomes null.
            return null;
        }
    }
}
