/*
 * Highlights a row with a color supplied by the binding itself when its workMode matches the
 * parameter, and is otherwise transparent; the foreground multi-converter reuses IsSelected and
 * TryParseColor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    /// <summary>
    /// Multi-binding variant of <see cref="WorkModeHighlightConverter"/>. Receives two
    /// values: the entry's workMode and a color string. Highlights the row with that color
    /// when the workMode matches the parameter; otherwise transparent.
    /// </summary>
    public class WorkModeHighlightMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Both checks must pass, so a matching mode with an unparsable color still returns
            // transparent.
            if (IsSelected(values, parameter) && TryParseColor(values, out var brush))
                return brush;

            return Brushes.Transparent;
        }

        internal static bool IsSelected(IList<object?>? values, object? parameter)
        {
            // values[0] is the workMode; an empty list or a non-string item never matches, and
            // case is ignored, so "workstatus" matches "WorkStatus".
            var mode = values is { Count: > 0 } ? values[0] as string : null;
            var target = parameter as string;
            return !string.IsNullOrEmpty(mode)
                   && string.Equals(mode, target, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool TryParseColor(IList<object?>? values, out IBrush brush)
        {
            brush = Brushes.Transparent;
            // values[1] holds the color text; brush stays transparent whenever false is returned.
            var color = values is { Count: > 1 } ? values[1] as string : null;
            if (string.IsNullOrWhiteSpace(color))
                return false;

            try
            {
                brush = new SolidColorBrush(Color.Parse(color));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
