/*
 * Forwards each conversion to the core converter registered in the Unity container as
 * "CurrentServerTimeDisplayConverter". Only the bound value and parameter are passed on.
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
    /// Current server time display converter.
    /// </summary>
    public class CurrentServerTimeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The key string must match the container registration exactly, and the lookup is
            // repeated on each conversion.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("CurrentServerTimeDisplayConverter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only, so back-conversion yields null.
            return null;
        }
    }
}
