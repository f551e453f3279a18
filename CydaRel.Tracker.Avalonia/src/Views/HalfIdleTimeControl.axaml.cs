using Avalonia.Controls;
using Avalonia.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    /// <summary>
    /// The half-idle countdown (the Avalonia form of 011's HalfIdleTimeControl): a click anywhere proves the user
    /// is working.
    /// </summary>
    public partial class HalfIdleTimeControl : UserControl, IHalfIdleTimeControl
    {
        private readonly IHalfIdleTimeViewModel _halfIdleTimeViewModel;

        public HalfIdleTimeControl()
        {
            InitializeComponent();
            _halfIdleTimeViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IHalfIdleTimeViewModel>();
            DataContext = _halfIdleTimeViewModel;
        }

        private void OnHalfIdleCancelClicked(object sender, PointerPressedEventArgs e)
        {
            Utilities.TryCatch("User Clicked on Window to prove he is working",
                () => _halfIdleTimeViewModel.HandleWindowClickedToProveAsWorking());
        }
    }
}
