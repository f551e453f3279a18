using Avalonia.Controls;
using Avalonia.Threading;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The break-reason lists sit hidden under their search box until the box is pressed.
    /// </summary>
    public static class ComboBoxDropDown
    {
        /// <summary>
        /// Shows the list and opens its drop-down; the drop-down opens once the list has been laid out.
        /// </summary>
        public static void ShowAndOpen(ComboBox comboBox)
        {
            comboBox.IsVisible = true;
            Dispatcher.UIThread.Post(() => comboBox.IsDropDownOpen = true, DispatcherPriority.Loaded);
        }
    }
}
