/*
 * Xamarin.Forms view that takes its half-idle view model from the shared Unity container, binds to
 * it, and passes a cancel click on to that view model.
 */
namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    using System;
    using System.CodeDom.Compiler;
    using Core;
    using Core.ViewComponent.Interfaces.ViewModels;
    using Core.ViewComponent.Interfaces.Views;
    using Unity;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HalfIdleTimeControl 
        : ContentView, IHalfIdleTimeControl
    {
        private readonly IHalfIdleTimeViewModel _halfIdleTimeViewModel;

        public HalfIdleTimeControl()
        {
            InitializeComponent();

            // The view model is resolved after InitializeComponent and then set as BindingContext,
            // so the XAML bindings read their values from this one instance.
            _halfIdleTimeViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IHalfIdleTimeViewModel>();
            BindingContext = _halfIdleTimeViewModel;
        }

        private void OnHalfIdleCancelClicked(
            object sender, 
            EventArgs eventArgs)
        {
            // Runs the view model's handler inside the shared TryCatch helper, together with a
            // text that describes the user action.
            Core.Common.Utilities.TryCatch(
                "User Clicked on Window to prove he is working",
                () => _halfIdleTimeViewModel.HandleWindowClickedToProveAsWorking());
        }
    }
}
