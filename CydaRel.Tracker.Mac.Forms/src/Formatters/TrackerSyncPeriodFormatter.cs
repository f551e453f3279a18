/*
 * Delegates formatting to the core converter named "TrackerSyncPeriodFormatter" in the
 * application's Unity container and keeps no logic itself.
 */
using System;
using System.Globalization;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;
using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Formatters
{
    /// <summary>
    /// Tracker sync period formatter.
    /// </summary>
    public class TrackerSyncPeriodFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The named lookup runs per conversion, and the string must match the registration
            // exactly. Target type and culture go unused.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TrackerSyncPeriodFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and yields null.
            return null;
        }
    }
}
