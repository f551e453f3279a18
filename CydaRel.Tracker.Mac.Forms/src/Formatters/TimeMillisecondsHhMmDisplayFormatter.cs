/*
 * Adapter over the core converter registered in Unity as "TimeMillisecondsHhMmDisplayFormatter".
 * It hands over the bound value and parameter and returns the result.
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
    /// Time milliseconds hh mm display formatter.
    /// </summary>
    public class TimeMillisecondsHhMmDisplayFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The key must match the registration string exactly. The container is queried on
            // every binding update.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TimeMillisecondsHhMmDisplayFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse conversion, so this returns null.
            return null;
        }
    }
}
