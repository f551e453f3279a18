using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    /// <summary>
    /// Shows an element while the bound count is zero (or there is no count).
    /// </summary>
    public class ZeroToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null || System.Convert.ToDouble(value, CultureInfo.InvariantCulture) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
