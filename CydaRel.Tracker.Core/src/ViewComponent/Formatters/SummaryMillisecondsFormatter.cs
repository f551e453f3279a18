using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// A duration given in milliseconds as hours, minutes and seconds (hh:mm:ss); hours go past 24.
    /// Anything that is not a number shows 00:00:00.
    /// </summary>
    public class SummaryMillisecondsFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            var milliseconds = value is IConvertible convertible && value is not string ? convertible.ToDouble(null) : 0d;
            var duration = TimeSpan.FromMilliseconds(Math.Max(0d, milliseconds));
            return $"{(int)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
        }
    }
}
