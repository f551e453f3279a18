/*
 * Thin wrapper that passes the bound value and parameter to the core converter named
 * "SummaryTrackerStatusFormatter" in the application's Unity container.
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
    /// Summary tracker status formatter.
    /// </summary>
    public class SummaryTrackerStatusFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Looked up on each call, so the registration must be in place first. The culture and
            // target type go unused.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("SummaryTrackerStatusFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse mapping, so this returns null.
            return null;
        }
    }
}
