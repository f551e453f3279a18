/*
 * A strip of tab-like frames works as navigation. Tapping a tab clears every highlight, highlights
 * that tab and asks the representation view model to load that section. Both view models are
 * resolved from the shared Unity container, and the representation view model is also the binding
 * context. Switch events from either view model send the strip back to Home, while the
 * break-options event only clears the highlights. Each tap handler runs in the same order (reset,
 * highlight, load), so at most one tab is highlighted at a time.
 */
using Unity;
using System;
using System.CodeDom.Compiler;
using CydaRel.Tracker.Core;
using Xamarin.Forms.Xaml;
using CydaRel.Tracker.Core.Common;
using Xamarin.Forms;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TrackerOptionsControl : ContentView, ITrackerOptionsControl {
		/// <summary>
		/// Loads each section's content and raises the home-switch and break-options events; it is
		/// also the binding context.
		/// </summary>
		private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
		/// <summary>
		/// Raises SwitchViewHandler and is told to refresh visibilities once the strip has returned
		/// to Home.
		/// </summary>
		private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;

		public TrackerOptionsControl ()
		{
			// Must run before anything else here, because it creates the named frames and labels
			// that the constructor and handlers use.
			InitializeComponent ();

			_trackingRepresentationViewModel =
				ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel> ();
			_trackerInteractiveViewModel = 
				ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel> ();
			
			
			BindingContext = _trackingRepresentationViewModel;
			// Both switch events share one handler, so either view model can force the strip back
			// to Home.
			_trackerInteractiveViewModel.SwitchViewHandler
			                            += OnSwitchViewHandler;
			_trackingRepresentationViewModel.SwitchToHomeViewEventHandler 
			                                += OnSwitchViewHandler;
			_trackingRepresentationViewModel.BreakOptionsEnableHandler 
			                                += OnRefreshViews;
			// The Help label starts red to match ResetStyles, which keeps it red whenever Help is
			// not selected.
			HelpLabel.TextColor = Color.Red;
		}

		/// <summary>
		/// Clears every highlight without selecting a tab or loading any content.
		/// </summary>
		void OnRefreshViews (object sender, EventArgs e)
		{
			ResetStyles ();
		}

		void OnSwitchViewHandler (object sender, EventArgs e) {
			GoHomeView ();
			// Runs after GoHomeView, so visibilities are refreshed once the Home content is
			// loaded.
			_trackerInteractiveViewModel.RefreshVisibilities ();
		}

		void OnHomeClicked (object sender, EventArgs e)
		{
			GoHomeView ();
		}

		/// <summary>
		/// Shared by the Home tap and both switch events. Unlike the other tabs, it calls
		/// RefreshView after loading the timer details.
		/// </summary>
		private void GoHomeView ()
		{
			Utilities.TryCatch ("On home clicked", () => {
				ResetStyles ();
				HomeFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				HomeLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadTimerDetails ();
				_trackingRepresentationViewModel.RefreshView ();
			});
		}

		void OnMyActivityClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch ("On MyActivity Clicked", () =>
			{
				ResetStyles ();
				MyActivityFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				MyActivityLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadActivityDetails ();
			});
		}

		void OnSummaryClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch ("On Summary Clicked", () =>
			{
				ResetStyles ();
				SummaryFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				SummaryLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadSummaryDetails ();
			});
		}

		void OnSettingsClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch("On Settings Clicked", () =>
			{
				ResetStyles ();
				SettingsFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				SettingsLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadSettings ();
			});
		}

		void OnHelpClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch("On Help Clicked", () =>
			{
				ResetStyles ();
				HelpFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				HelpLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadMoreOptions ();
			});
		}

		/// <summary>
		/// Puts every tab back to unselected, with white frames and accent-coloured labels. The
		/// Help label is the exception: it turns red instead, and is white only while Help is
		/// selected.
		/// </summary>
		private void ResetStyles ()
		{
			Utilities.TryCatch ("Reset styles", () =>
			{
				HomeFrame.BackgroundColor = Color.White;
				MyActivityFrame.BackgroundColor = Color.White;
				SummaryFrame.BackgroundColor = Color.White;
				SettingsFrame.BackgroundColor = Color.White;
				HelpFrame.BackgroundColor = Color.White;
				AppFrame.BackgroundColor = Color.White;
				EventsFrame.BackgroundColor = Color.White;

				HomeLabel.TextColor = Color.FromHex ("#29B8AE");
				MyActivityLabel.TextColor = Color.FromHex ("#29B8AE");
				SummaryLabel.TextColor = Color.FromHex ("#29B8AE");
				SettingsLabel.TextColor = Color.FromHex ("#29B8AE");
				HelpLabel.TextColor = Color.Red;
				AppsLabel.TextColor = Color.FromHex ("#29B8AE");
				EventsLabel.TextColor = Color.FromHex ("#29B8AE");
			});
		}

		void OnEventsClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch("On Events Clicked", () =>
			{
				ResetStyles ();
				EventsFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				EventsLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadEventsDetails ();
			});
		}

		/// <summary>
		/// Highlights the App frame together with the Apps label, then loads the per-application
		/// summary.
		/// </summary>
		void OnAppSummaryClicked (object sender, EventArgs e)
		{
			Utilities.TryCatch("On Events Clicked", () =>
			{
				ResetStyles ();
				AppFrame.BackgroundColor = Color.FromHex ("#29B8AE");
				AppsLabel.TextColor = Color.White;
				_trackingRepresentationViewModel.LoadAppSummaryDetails ();
			});
		}
    }
}
