/*
 * Forwards the bound value and parameter to the core converter named "ToggleButtonToTextConvertor"
 * in the Unity container and returns its result.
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
    /// Toggle button to text convertor.
    /// </summary>
    public class ToggleButtonToTextConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The lookup by this exact name repeats on each binding update. The culture argument
            // is not passed on.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("ToggleButtonToTextConvertor").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // No reverse mapping, so this returns null.
            return null;
        }
    }
}
