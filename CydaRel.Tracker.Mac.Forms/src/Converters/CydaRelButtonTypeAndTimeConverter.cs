/*
 * Builds a button caption from the binding parameter and appends the bound time in parentheses
 * when there is one.
 */
using System;
using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    public class CydaRelButtonTypeAndTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast yields null for anything that is not a DateTime, so a missing or
            // wrong-typed value leaves only the caption.
            DateTime? dateTime = value as DateTime?;
            var text = (string)parameter;
            // For example, parameter "Start" with 2:05 PM gives "Start (02:05 PM)".
            return dateTime.HasValue
                ? text + " (" + dateTime.Value.ToString("hh:mm tt") + ")"
                : text;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
