/*
 * Bridges Xamarin.Forms bindings to the core converter registered in Unity as
 * "MyActivityTimeFormatter", forwarding the bound value and parameter.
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
    /// My activity time formatter.
    /// </summary>
    public class MyActivityTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Looked up by name on every call, so the registration must precede the first binding.
            // Culture is not passed on.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("MyActivityTimeFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse conversion, so this returns null.
            return null;
        }
    }
}
