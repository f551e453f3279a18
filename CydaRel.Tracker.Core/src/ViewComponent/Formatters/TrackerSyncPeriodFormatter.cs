using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// How often the timed sync runs (StatusCounterProvider.TrackerSyncPeriod), in whole minutes, or
    /// seconds below one minute. No period shows empty text.
    /// </summary>
    public class TrackerSyncPeriodFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            if (value is not TimeSpan period)
            {
                return string.Empty;
            }

            return period.TotalMinutes >= 1
                ? $"Syncs every {(int)period.TotalMinutes} min"
                : $"Syncs every {(int)period.TotalSeconds} sec";
        }
    }
}
