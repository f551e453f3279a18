/*
 * Delegates formatting to the core converter registered under "SummaryMillisecondsFormatter" in
 * the Unity container. This class holds no logic of its own.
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
    /// Summary milliseconds formatter.
    /// </summary>
    public class SummaryMillisecondsFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The named resolve runs on every binding update, so the registration must exist
            // before the view is shown.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("SummaryMillisecondsFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and yields null.
            return null;
        }
    }
}
