/*
 * Keeps a break-reason picker and a free-text reason box in step with a tracking view model
 * resolved from the application's Unity container. Picking an item copies it into the view model,
 * sets the others flag and fills the text box from the item's description. Typing pushes the text
 * back into the view model, and the view model can raise a reset that clears both controls.
 */
using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Unity;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BreakOptionsControl : ContentView, IBreakOptionsControl
    {
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;

        public BreakOptionsControl()
        {
            this.InitializeComponent();
            // The view model is resolved before it becomes the binding context, so the XAML
            // bindings and the handlers below share this one instance.
            _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            this.BindingContext = _trackingRepresentationViewModel;
            // Gives the view model a way to clear the picker and the text box from its side.
            _trackingRepresentationViewModel.BreakOptionsResetHandler += OnResetBreakOptions;
        }
        public void OnBreakOptionsSelectionChanged(object sender, EventArgs e)
        {
            // A null selection, such as the one left by a reset, fails the type test and leaves
            // the view model untouched.
            if (this.BreakReason.SelectedItem is BreakReasonsModel model)
            {
                _trackingRepresentationViewModel.SelectedBreakReason = model;
                // The placeholder entry, whose text matches the title restored on reset, turns the
                // others flag off and empties the text box.
                if (_trackingRepresentationViewModel.SelectedBreakReason.BreakReason == "Select Reason")
                {
                    _trackingRepresentationViewModel.IsOtherOptionSelected = false;
                    ReasonTextBox.Text = "";
                }
                else
                {
                    //Others option
                    if (_trackingRepresentationViewModel.SelectedBreakReason.Id == _trackingRepresentationViewModel.OthersBreakReasonId)
                        _trackingRepresentationViewModel.IsOtherOptionSelected = true;
                    else
                        _trackingRepresentationViewModel.IsOtherOptionSelected = false;
                    // Choosing a real reason drops any earlier validation message.
                    _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
                    if (string.IsNullOrEmpty(_trackingRepresentationViewModel.SelectedBreakReason.Description))
                        ReasonTextBox.Text = _trackingRepresentationViewModel.SelectedBreakReason.Description;
                    else
                        ReasonTextBox.Text = _trackingRepresentationViewModel.SelectedBreakReason.Description;
                }
                // This runs after both branches, so UserTypedReason ends equal to the box text,
                // which is empty for the placeholder.
                _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;
            }
        }
        private void OnResetBreakOptions(object sender, EventArgs e)
        {
            BreakReason.SelectedItem = null;
            BreakReason.Title = "Select Reason";
            ReasonTextBox.Text = null;

        }
        private void OnReasonChanged(object sender, TextChangedEventArgs e)
        {
            _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;
            // The typed text is also written into the BreakReason of the model held as
            // SelectedBreakReason.
            if (_trackingRepresentationViewModel.SelectedBreakReason != null)
                _trackingRepresentationViewModel.SelectedBreakReason.BreakReason = ReasonTextBox.Text;
            // Editing the text clears the validation message, just as choosing a reason does.
            _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
        }
    }
}
