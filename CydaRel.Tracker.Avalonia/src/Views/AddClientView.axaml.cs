/*
 * Picks how a ComboBox item is rendered by reading one of two templates attached to the ComboBox
 * itself. If the item's control sits directly inside a ComboBoxItem, it uses the drop-down
 * template. Otherwise it uses the selected-item template. When neither applies, it falls back to a
 * TextBlock showing the data's text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.VisualTree;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public class ComboBoxItemTemplateChooser : IDataTemplate
{
    /// <summary>
    /// Template for the closed box's selected-item area.
    /// </summary>
    public static readonly AttachedProperty<IDataTemplate> SelectedTemplateProperty =
        AvaloniaProperty.RegisterAttached<ComboBoxItemTemplateChooser, ComboBox, IDataTemplate>(
            "SelectedTemplate");

    public static IDataTemplate GetSelectedTemplate(ComboBox comboBox)
    {
        return comboBox.GetValue(SelectedTemplateProperty);
    }

    public static void SetSelectedTemplate(ComboBox comboBox, IDataTemplate template)
    {
        comboBox.SetValue(SelectedTemplateProperty, template);
    }

    /// <summary>
    /// Template for rows in the open drop-down list.
    /// </summary>
    public static readonly AttachedProperty<IDataTemplate> DropDownTemplateProperty =
        AvaloniaProperty.RegisterAttached<ComboBoxItemTemplateChooser, ComboBox, IDataTemplate>("DropDownTemplate");

    public static IDataTemplate GetDropDownTemplate(ComboBox comboBox)
    {
        return comboBox.GetValue(DropDownTemplateProperty);
    }

    public static void SetDropDownTemplate(ComboBox comboBox, IDataTemplate template)
    {
        comboBox.SetValue(DropDownTemplateProperty, template);
    }

    /// <summary>
    /// Accepts any data, so this chooser handles everything it is assigned to.
    /// </summary>
    public bool Match(object? data)
    {
        return true;
    }

    public Control Build(object? data)
    {
        if (data is Control control)
        {
            // Only the immediate visual parent is checked, so more deeply nested controls fall
            // through to the selected template.
            if (control.GetVisualParent<ComboBoxItem>() is { } comboBoxItem)
            {
                // An unset template gives null, which yields a TextBlock.
                return GetDropDownTemplate(comboBoxItem.FindAncestorOfType<ComboBox>()!)?.Build(data) ??
                       new TextBlock { Text = data.ToString() };
            }

            return GetSelectedTemplate(control.FindAncestorOfType<ComboBox>()!)?.Build(data) ??
                   new TextBlock { Text = data.ToString() };
        }

        // Non-control data shows its ToString text, and null data gives a TextBlock with null
        // text.
        return new TextBlock { Text = data?.ToString() };
    }
}
