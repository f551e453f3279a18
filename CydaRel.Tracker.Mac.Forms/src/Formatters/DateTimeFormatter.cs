/*
 * Passes bindings through to the core converter registered in Unity as "DateTimeFormatter" and
 * returns its output unchanged.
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
    /// Date time formatter.
    /// </summary>
    public class DateTimeFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The named lookup runs per conversion, so the registration must exist first. Target
            // type and culture are ignored.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("DateTimeFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way binding only, so this returns null.
            return null;
        }
    }
}
