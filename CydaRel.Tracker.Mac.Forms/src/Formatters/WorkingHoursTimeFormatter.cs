/*
 * Bridges XAML bindings to the core converter registered under "WorkingHoursTimeFormatter" in
 * Unity, passing the bound value and parameter.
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
    /// Working hours time formatter.
    /// </summary>
    public class WorkingHoursTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Looked up anew for every binding update, so the registration must exist before the
            // view binds.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("WorkingHoursTimeFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse conversion, so this returns null.
            return null;
        }
    }
}
