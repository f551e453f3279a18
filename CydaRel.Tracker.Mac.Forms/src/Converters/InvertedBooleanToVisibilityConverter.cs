/*
 * Negates a bound boolean and treats null as false, so an unset value yields true.
 */
using System;
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    using global::Xamarin.Forms;

    /// <summary>
    /// Inverted boolean to visibility converter.
    /// </summary>
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // True gives false, false gives true, and null gives true. The null case is where this
            // differs from the plain inverted converter.
            return !(value != null && (bool) value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
