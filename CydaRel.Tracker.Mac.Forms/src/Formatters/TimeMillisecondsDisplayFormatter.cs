/*
 * Bridges XAML bindings to the core converter named "TimeMillisecondsDisplayFormatter" in the
 * Unity container. All formatting happens there.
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
    /// Time milliseconds display formatter.
    /// </summary>
    public class TimeMillisecondsDisplayFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Resolved anew each call, so the registration must exist before binding. Target type
            // and culture are not forwarded.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TimeMillisecondsDisplayFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and returns null.
            return null;
        }
    }
}
