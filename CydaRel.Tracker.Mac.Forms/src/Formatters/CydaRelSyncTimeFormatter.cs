/*
 * Adapter that hands the bound value and parameter to the core converter named
 * "CydaRelSyncTimeFormatter" in the application's Unity container.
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
    /// Cydarel sync time formatter.
    /// </summary>
    public class CydaRelSyncTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The container is queried on every conversion. A missing registration for this name
            // surfaces here, at binding time.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("CydaRelSyncTimeFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and returns null.
            return null;
        }
    }
}
