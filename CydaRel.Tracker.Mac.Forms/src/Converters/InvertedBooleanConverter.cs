/*
 * Negates a bound boolean for one-way bindings. Converting back gives null.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    /// <summary>
    /// Inverted boolean converter.
    /// </summary>
    public class InvertedBooleanConverter: IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so it must be a non-null bool. Null or any other type
            // throws instead of giving a default.
            return !(bool) value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
