/*
 * Delegates each conversion to the core converter named "TimeSecondsDisplayFormatter" in the
 * application's Unity container.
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
    /// Time seconds display formatter.
    /// </summary>
    public class TimeSecondsDisplayFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Looked up per call, so the registration must precede the first binding. Only the
            // value and parameter reach the core converter.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TimeSecondsDisplayFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only, so back-conversion yields null.
            return null;
        }
    }
}
