using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// When the last sync with the server went through (StatusCounterProvider.TrackerLatestSyncMarker,
    /// UTC), in local time. Nothing synced yet shows "Not synced yet".
    /// </summary>
    public class CydaRelSyncTimeFormatter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            if (value is DateTime syncedUtc)
            {
                return "Last synced at " + DateTime.SpecifyKind(syncedUtc, DateTimeKind.Utc).ToLocalTime().ToString("hh:mm tt");
            }

            return "Not synced yet";
        }
    }
}
