/*
 * Thin Xamarin.Forms wrapper around a shared core converter. Convert fetches the
 * ICoreValueConverter named "ApplicationDateTimeEntityToTimeConverter" from the Unity container
 * and returns whatever it produces.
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
    /// Application date time entity to time converter.
    /// </summary>
    public class ApplicationDateTimeEntityToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The resolve happens on every call, so the named registration must exist before any
            // binding evaluates. Target type and culture are dropped.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("ApplicationDateTimeEntityToTimeConverter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
