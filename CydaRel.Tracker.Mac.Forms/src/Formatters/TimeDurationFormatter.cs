/*
 * Forwards bindings to the core converter registered in Unity as "TimeDurationFormatter" and
 * returns its output unchanged.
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
    /// Time duration formatter.
    /// </summary>
    public class TimeDurationFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The lookup by this exact name repeats for every conversion, and only the value and
            // parameter are passed on.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TimeDurationFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way binding only, so back-conversion returns null.
            return null;
        }
    }
}
