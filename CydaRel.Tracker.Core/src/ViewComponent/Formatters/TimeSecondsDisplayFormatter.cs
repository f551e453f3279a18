using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// A number of seconds as minutes and seconds (mm:ss). With the parameter True (a countdown shown
    /// large) it is the plain number of seconds left. Anything that is not a number counts as 0.
    /// </summary>
    public class TimeSecondsDisplayFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            var seconds = value is IConvertible convertible && value is not string ? (long)Math.Max(0d, convertible.ToDouble(null)) : 0L;
            if (string.Equals(parameter?.ToString(), bool.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                return seconds.ToString();
            }

            return $"{seconds / 60:00}:{seconds % 60:00}";
        }
    }
}
