using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.Formatters
{
    /// <summary>
    /// The server's time (StatusCounterProvider.ServerTime, UTC) in local time with its date. No server
    /// time yet shows "-".
    /// </summary>
    public class CurrentServerTimeDisplayConverter : ICoreValueConverter
    {
        public string Convert(object value, object parameter)
        {
            if (value is DateTime serverTimeUtc)
            {
                return DateTime.SpecifyKind(serverTimeUtc, DateTimeKind.Utc).ToLocalTime().ToString("dd MMM yyyy hh:mm:ss tt");
            }

            return "-";
        }
    }
}
