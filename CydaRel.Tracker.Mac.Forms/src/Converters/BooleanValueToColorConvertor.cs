/*
 * Adapts the Xamarin.Forms converter interface to a shared core converter. Each conversion asks
 * the application's Unity container for the ICoreValueConverter registered under this class's
 * name, then passes on only the bound value and parameter.
 */
using System;
using System.Globalization;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;
using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Converters
{
    /// <summary>
    /// Boolean value to color convertor.
    /// </summary>
    public class BooleanValueToColorConvertor : IValueConverter
    {
        public BooleanValueToColorConvertor()
        {
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The lookup runs on every conversion, so the named registration must exist before the
            // first binding is evaluated. Target type and culture are not forwarded.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("BooleanValueToColorConvertor").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and always yields null.
            return null;
        }
    }
}
