using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// A duration (a TimeSpan, or a number of milliseconds) as hours, minutes and seconds (hh:mm:ss);
    /// hours go past 24. No duration shows empty text.
    /// </summary>
    public class TimeDurationFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            TimeSpan duration;
            if (value is TimeSpan timeSpan)
            {
                duration = timeSpan;
            }
            else if (value is IConvertible convertible && value is not string)
            {
                duration = TimeSpan.FromMilliseconds(convertible.ToDouble(null));
            }
            else
            {
                return string.Empty;
            }

            if (duration < TimeSpan.Zero)
            {
                duration = TimeSpan.Zero;
            }

            return $"{(int)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
        }
    }
}
