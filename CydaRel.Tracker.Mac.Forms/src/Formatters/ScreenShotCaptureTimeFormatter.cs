/*
 * Forwards each conversion to the core converter named "ScreenShotCaptureTimeFormatter" in the
 * application's Unity container and returns its result as is.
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
    /// Screen shot capture time formatter.
    /// </summary>
    public class ScreenShotCaptureTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The registration name must match this string exactly. The container is consulted
            // anew each time a binding updates.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("ScreenShotCaptureTimeFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Back-conversion is unsupported and returns null.
            return null;
        }
    }
}
