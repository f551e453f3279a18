/*
 * Wraps the core converter registered under "IsIdleFormatter" in the Unity container so XAML
 * bindings can use it.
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
    /// Is idle formatter.
    /// </summary>
    public class IsIdleFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The resolve and the conversion happen on each binding update. Only the value and
            // parameter reach the core converter.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("IsIdleFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion gives null, since nothing maps back.
            return null;
        }
    }
}
