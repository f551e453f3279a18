using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace CydaRel.Tracker.Avalonia.Helpers
{
    /// <summary>
    /// Lets a window without a title bar be moved by dragging it anywhere with the left button. The locked
    /// (fullscreen) mode turns it off so the window stays where it is.
    /// </summary>
    public static class WindowDragHelper
    {
        private static readonly ConditionalWeakTable<Window, object> DragEnabledWindows = new ConditionalWeakTable<Window, object>();

        public static void EnableDragMove(Window window)
        {
            if (DragEnabledWindows.TryGetValue(window, out _))
            {
                return;
            }

            DragEnabledWindows.Add(window, null);
            window.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble);
        }

        public static void DisableDragMove(Window window)
        {
            if (DragEnabledWindows.Remove(window))
            {
                window.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
            }
        }

        /// <summary>
        /// Presses a child handled itself (text boxes, buttons, lists) do not reach here.
        /// </summary>
        private static void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (sender is Window window && e.GetCurrentPoint(window).Properties.IsLeftButtonPressed)
            {
                window.BeginMoveDrag(e);
            }
        }
    }
}
