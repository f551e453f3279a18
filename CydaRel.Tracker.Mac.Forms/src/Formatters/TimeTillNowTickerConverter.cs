/*
 * Wraps the core converter registered under "TimeTillNowTickerConverter" in Unity so Xamarin.Forms
 * bindings can call it.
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
    /// Time till now ticker converter.
    /// </summary>
    public class TimeTillNowTickerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The resolve runs on every conversion, so the named registration must already exist.
            // Target type and culture are dropped.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TimeTillNowTickerConverter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and returns null.
            return null;
        }
    }
}
