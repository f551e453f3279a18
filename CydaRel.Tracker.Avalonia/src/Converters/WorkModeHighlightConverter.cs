using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Unity;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    /// <summary>
    /// Returns the row highlight brush (status color) only when the task's current
    /// workMode matches the parameter ("WorkStatus" | "PauseStatus" | "IdleStatus");
    /// otherwise transparent. Shows exactly one highlighted status per task row.
    /// </summary>
    public class WorkModeHighlightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is case-insensitive, so "workstatus" still highlights the WorkStatus row.
            if (!IsSelected(value, parameter))
                return Brushes.Transparent;

            // Every matching row gets the same global status colour from the database, not a
            // colour of its own.
            return StatusBrush();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return null;
        }

        internal static bool IsSelected(object? value, object? parameter)
        {
            var mode = value as string;
            var target = parameter as string;

            // Empty/unset workMode never highlights, even if the param were ever empty.
            return !string.IsNullOrEmpty(mode)
                   && string.Equals(mode, target, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any failure, whether resolving, reading or parsing the colour, yields transparent
        /// instead of an exception in the binding.
        /// </summary>
        internal static IBrush StatusBrush()
        {
            try
            {
                var db = ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>();
                // An empty or whitespace colour also gives transparent, so a matching row can
                // still show no highlight.
                var color = db?.CurrentStatusCheckingColor;
                if (!string.IsNullOrWhiteSpace(color))
                    return new SolidColorBrush(Color.Parse(color));
            }
            catch
            {
                // Falls through to transparent below.
            }

            return Brushes.Transparent;
        }
    }
}
