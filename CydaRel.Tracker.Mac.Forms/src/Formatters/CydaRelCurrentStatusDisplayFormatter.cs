/*
 * Delegates the status text to the core converter registered in Unity under
 * "CydaRelCurrentStatusDisplayFormatter". This class only adapts the Xamarin.Forms signature to
 * it.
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
    /// CydaRel current status display formatter.
    /// </summary>
    public class CydaRelCurrentStatusDisplayFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Resolved on each call, so the registration must be in place before the view binds.
            // The culture argument is not forwarded.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("CydaRelCurrentStatusDisplayFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse mapping, so this returns null.
            return null;
        }
    }
}
