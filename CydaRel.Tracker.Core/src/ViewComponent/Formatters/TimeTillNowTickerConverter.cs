using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// How long ago a moment (UTC) was, as minutes and seconds (mm:ss), or hours too once past an
    /// hour. No moment shows "-".
    /// </summary>
    public class TimeTillNowTickerConverter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            if (value is not DateTime momentUtc)
            {
                return "-";
            }

            var elapsed = DateTime.UtcNow - DateTime.SpecifyKind(momentUtc, DateTimeKind.Utc);
            if (elapsed < TimeSpan.Zero)
            {
                elapsed = TimeSpan.Zero;
            }

            return elapsed.TotalHours >= 1
                ? $"{(int)elapsed.TotalHours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}"
                : $"{elapsed.Minutes:00}:{elapsed.Seconds:00}";
        }
    }
}
