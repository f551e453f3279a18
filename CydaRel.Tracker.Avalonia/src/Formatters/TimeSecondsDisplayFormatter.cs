using System;
using System.Globalization;
using Avalonia.Data.Converters;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Formatters
{
    /// <summary>
    /// The seconds left of the half-idle countdown. Hands on to the core's converter registered by this name, as the Forms views' formatter of the
    /// same name does.
    /// </summary>
    public class TimeSecondsDisplayFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ApplicationUnityConfig.UnityContainer.Resolve<ICoreValueConverter>("TimeSecondsDisplayFormatter").Convert(value, parameter);
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
