using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;
using System.Reflection;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Converters
{
    /// <summary>
    /// Converter that creates a gradient background based on color parameter
    /// </summary>
    public class GradientBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// The parameter only picks the colour; the bound value only decides gradient versus the
        /// fixed solid brush. A parameter that is not a string keeps red.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Default brush when no color is set (matching original AXAML)
            Color gradientColor = Colors.Red; // Default to red (OfflineBrush in AXAML)

            // Parse color parameter (e.g., "OnlineBrush", "WorkBrush", "PauseBrush")
            // Map user-defined colors to actual gradient colors
            if (parameter is string colorName)
            {
                // Map user color names to gradient colors
                // These match the original AXAML - GradientStop only uses Color, not Brush
                string gradientColorKey = colorName switch
                {
                    "OnlineBrush" => "Red",     // Use red gradient for online/active state (active work)
                    "OfflineBrush" => "Red",    // Use red for offline/inactive state
                    "WorkBrush" => "Green",     // Use green gradient for work state
                    "PauseBrush" => "Red",      // Use red gradient for pause state (not pure orange)
                    _ => colorName              // Use the color name directly if it's already a gradient color
                };

                // Try to parse color from color name (e.g., "Red", "Green", "Blue")
                var colorProperty = typeof(Colors).GetProperty(gradientColorKey, 
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                // Names that match no static Colors property, such as a hex string, leave the
                // colour red rather than throwing.
                if (colorProperty != null)
                {
                    var colorValue = colorProperty.GetValue(null);
                    if (colorValue is Color color)
                    {
                        gradientColor = color;
                    }
                }
            }

            // If value is true (IsChecked), return gradient brush
            if (value is bool isChecked && isChecked)
            {
                // Create a gradient brush that mimics the tb-* class gradient effect
                // This matches the original AXAML which used GradientStop with only Color (Opacity=0.9)
                // Note: AXAML GradientStop doesn't have a Brush property, only Color and Offset
                var gradientBrush = new LinearGradientBrush
                {
                    GradientStops = new GradientStops
                    {
                        new GradientStop(gradientColor, 0.9)
                    }
                };
                
                // The brush has a single stop at offset 0.9, so it has one colour and no visible
                // blend.
                return gradientBrush;
            }

            // If value is false (IsChecked not selected), return ConBg brush
            return new SolidColorBrush(Color.Parse("#D57F29")); // PrimaryBrush color
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Used for one-way bindings only; a two-way binding would throw here.
            throw new NotSupportedException();
        }
    }
}
