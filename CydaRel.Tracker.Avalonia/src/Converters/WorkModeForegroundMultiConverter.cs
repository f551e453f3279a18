using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    /// <summary>
    /// Multi-binding converter. When the task row is highlighted the text colour is forced to white
    /// for legibility; otherwise the color from values[1] is used, or transparent if it cannot be parsed.
    /// Value[0] is the per-task workMode string; parameter is the status to match.
    /// </summary>
    public class WorkModeForegroundMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Highlighted rows always get white text, whatever colour the second value holds.
            if (WorkModeHighlightMultiConverter.IsSelected(values, parameter))
                return Brushes.White;

            // When the row is not highlighted, the text takes the second value's colour, which may
            // be the same colour a highlighted row uses as its background.
            return WorkModeHighlightMultiConverter.TryParseColor(values, out var brush)
                    ? brush
                    : Brushes.Transparent;
        }
    }
}
