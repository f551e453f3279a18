using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Formatters
{
    /// <summary>
    /// The start or end time of a period of the day's summary. Hands on to the core's converter registered by this name, as the Forms views' formatter of the
    /// same name does.
    /// </summary>
    public class SummaryApplicationDateTimeEntityFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ApplicationUnityConfig.UnityContainer.Resolve<ICoreValueConverter>("SummaryApplicationDateTimeEntityFormatter").Convert(value, parameter);
        }

        /// <summary>
        /// One-way only: nothing is written back (the summary grid's columns bind two-way).
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing;
        }
    }
}
