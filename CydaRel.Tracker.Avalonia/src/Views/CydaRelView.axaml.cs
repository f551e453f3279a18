/*
 * Brings the window to the front on request: it restores it if minimized or hidden, activates it,
 * takes focus only when the idle view model shows no work description, then centers it on the
 * primary screen's working area.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
	public class CydaRelView : Window, ICydaRelView
	{
		public void BringViewToForeground()
		{
			var logger = ApplicationUnityConfig.UnityContainer?.Resolve<ILoggingManager>();
			logger?.Enter($"{nameof(BringViewToForeground)}()");

			var idleViewModel = ApplicationUnityConfig.UnityContainer?.Resolve<IIdleTimeConfirmationViewModel>();

			// Restore window if minimized/hidden
			if (WindowState == WindowState.Minimized || !IsVisible || !IsVisible)
			{
				Show();
				WindowState = WindowState.Normal;
			}

			// Activate window
			Activate();

			// The pattern also fails when the container or view model is null, so focus is then
			// not taken.
			if (idleViewModel is { IsWorkDescriptionVisible: false })
			{
				Focus();
			}

			var screen = Screens.Primary;
			if (screen != null)
			{
				// Get primary screen bounds
				double screenWidth = screen.WorkingArea.Width;
				double screenHeight = screen.WorkingArea.Height;
				double windowWidth = Width;
				// Example: working area at X 0 and 1920 wide with an 800-wide window gives X = 0 +
				// (1920 - 800) / 2 = 560.
				double windowHeight = Height;
				// Calculate center position
				Position = new PixelPoint(
					(int)(screen.WorkingArea.X + (screenWidth - windowWidth) / 2),
					(int)(screen.WorkingArea.Y + (screenHeight - windowHeight) / 2));			
			}
		}

		public CydaRelView()
		{
		}
	}
}
