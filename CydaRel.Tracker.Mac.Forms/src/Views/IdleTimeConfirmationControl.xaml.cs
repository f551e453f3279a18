/*
 * Shows a Xamarin.Forms view where the user confirms idle time, either by picking a break reason
 * or by describing the work done. The constructor resolves the view model, task wrapper and
 * in-memory database from the Unity container, makes the view model the binding context and
 * subscribes to two of its events. When confirmation completes, the description box and picker are
 * cleared. When idle time is confirmed as working, focus moves to the picker or the text box,
 * depending on the server configuration. Changes to the picker and the text are copied back into
 * the view model.
 */
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CydaRel.Tracker.Mac.Forms.ViewComponent.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdleTimeConfirmationControl : ContentView, IIdleTimeConfirmationControl
    {
        private readonly ITaskWrapper _taskWrapper;
        private readonly IIdleTimeConfirmationViewModel _idleTimeConfirmationViewModel;
        private readonly InMemoryDb _inMemoryDb;

        public IdleTimeConfirmationControl()
        {
            this.InitializeComponent();
            // The view model must be resolved and subscribed before the handlers below can run,
            // since each handler reads it.
            this._idleTimeConfirmationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IIdleTimeConfirmationViewModel>();
            this.BindingContext = this._idleTimeConfirmationViewModel;
            this._idleTimeConfirmationViewModel.IdleConfirmationCompletedHandler += OnIdleTimeConfirmed;
            this._idleTimeConfirmationViewModel.IdleConfirmationAsWorkingHandler += OnIdleConfirmationAsWorkingEventHandler;

            this._taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            this._inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<InMemoryDb>();

            this._idleTimeConfirmationViewModel.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "AbilityToSelectBreakReasons")
                {
                    // Pauses the calling thread for 50 ms only when AbilityToSelectBreakReasons
                    // changes; other property changes do nothing here.
                    System.Threading.Thread.Sleep(50);
                }
            };
        }


        private void OnIdleTimeConfirmed(object sender, EventArgs e)
        {
            // Control state is reset on the UI thread because the view-model event may be raised
            // from another thread.
            this._taskWrapper.ExecuteFunctionInUiThread("Focusing Idle time confirmation text box", () =>
            {
                this.CompleteWorkingTimeDescription.Text = string.Empty;
                this.BreakReason.SelectedItem = null;
                // Restores the picker's placeholder title, the same text the selection handler
                // treats as "no reason chosen".
                this.BreakReason.Title = "Select Reason";
            });
        }

        private void OnDescriptionChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the view model's description in step with every edit in the text box.
            this._idleTimeConfirmationViewModel.WorkDescription = CompleteWorkingTimeDescription.Text;
        }

        private void OnIdleTimeConfirmationAsWorkingEventHandler(object sender, EventArgs e)
        {
            this._taskWrapper.ExecuteFunctionInUiThread("Focusing idle confirmation text box", () =>
        {
                this.CompleteWorkingTimeDescription.Focus();
            });
        }

        private void OnBreakOptionsSelectionChanged(object sender, EventArgs e)
        {
            // A null selection, or an item of any other type, is ignored and leaves the view model
            // unchanged.
            if (this.BreakReason.SelectedItem is BreakReasonsModel)
            {
                this._idleTimeConfirmationViewModel.SelectedBreakReason = (BreakReasonsModel)this.BreakReason.SelectedItem;
                // The placeholder entry counts as no choice: the "other" flag is cleared and the
                // description is emptied.
                if (this._idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason == "Select Reason")
                {
                    this._idleTimeConfirmationViewModel.IsOtherOptionSelected = false;
                    this._idleTimeConfirmationViewModel.WorkDescription = "";
                }
                else
                {
                    // Only the reason whose Id matches OthersBreakReasonId sets the "other" flag;
                    // every other reason clears it.
                    if(this._idleTimeConfirmationViewModel.SelectedBreakReason.Id == this._idleTimeConfirmationViewModel.OthersBreakReasonId)
                    {
                        this._idleTimeConfirmationViewModel.IsOtherOptionSelected = true;
                    }
                    else
                    {
                        this._idleTimeConfirmationViewModel.IsOtherOptionSelected = false;
                    }

                    // The description falls back to the reason's name: a reason with BreakReason
                    // "Lunch" and an empty Description yields WorkDescription "Lunch".
                    if(string.IsNullOrEmpty(this._idleTimeConfirmationViewModel.SelectedBreakReason.Description))
                    {
                        this._idleTimeConfirmationViewModel.WorkDescription = this._idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
                    }
                    else
                    {
                        this._idleTimeConfirmationViewModel.WorkDescription = this._idleTimeConfirmationViewModel.SelectedBreakReason.Description;
                    }
                }

                // Copies the chosen description into the text box so the user sees it and can edit
                // it.
                this.CompleteWorkingTimeDescription.Text = this._idleTimeConfirmationViewModel.WorkDescription;
            }
        }

        private void OnIdleConfirmationAsWorkingEventHandler(object sender, EventArgs e)
        {
            this._taskWrapper.ExecuteFunctionInUiThread("Focusing Idle time confirmation text box", () =>
            {
                // Reads the server configuration at focus time, so TrackerConfigFromServer and its
                // InteractiveModeSettings must already be loaded.
                if (this._inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectBreakReasons)
                {
                    this.BreakReason.Focus();
                }
                else
                {
                    this.CompleteWorkingTimeDescription.Focus();
                }
            });
        }
    }
}
