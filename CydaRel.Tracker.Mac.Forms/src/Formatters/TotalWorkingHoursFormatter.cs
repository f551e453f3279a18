/*
 * Adapts the Xamarin.Forms converter interface to the core converter registered in Unity as
 * "TotalWorkingHoursFormatter".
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
    /// Total working hours formatter.
    /// </summary>
    public class TotalWorkingHoursFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Resolved on every call, so the registration must be made before any binding
            // evaluates. Only the value and parameter are forwarded.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("TotalWorkingHoursFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only, so this returns null.
            return null;
        }
    }
}
