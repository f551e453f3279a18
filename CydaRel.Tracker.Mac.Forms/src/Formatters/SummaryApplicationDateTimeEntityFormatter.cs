/*
 * Adapts the Xamarin.Forms converter signature to the core converter registered in Unity as
 * "SummaryApplicationDateTimeEntityFormatter".
 */
using System;
using System.Globalization;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;
using Xamarin.Forms;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Formatters
{
    public class SummaryApplicationDateTimeEntityFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Resolved per conversion, and only the value and parameter are forwarded. Target type
            // and culture are dropped.
            return ApplicationUnityConfig.UnityContainer
                .Resolve<ICoreValueConverter>("SummaryApplicationDateTimeEntityFormatter").Convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only, so this returns null.
            return null;
        }
    }
}
