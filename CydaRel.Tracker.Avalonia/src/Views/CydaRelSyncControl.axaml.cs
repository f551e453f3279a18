/*
 * Gets its view model from the Unity container when constructed; on a pointer press it runs the
 * sync command only when the data context is the concrete sync view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
	public partial class CydaRelSyncControl : UserControl, ICydaRelSyncControl
	{
		public CydaRelSyncControl()
		{
			InitializeComponent();

			DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
		}

		private void OnSyncNowClicked(object? sender, PointerPressedEventArgs e)
		{
			// Any other data context, including null, makes the press do nothing, and CanExecute
			// keeps a disallowed sync from running.
			if (DataContext is CydaRelSyncViewModel vm && vm.SyncCommand.CanExecute(null))
			{
				vm.SyncCommand.Execute(null);
			}
		}
	}
}
