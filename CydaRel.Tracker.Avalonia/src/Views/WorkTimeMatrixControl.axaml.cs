/*
 * Code-behind for a user control that lets the user pick a break reason from a combo box and
 * pushes the choice into a view model resolved from the Unity container. The constructor makes
 * that view model the DataContext and subscribes to its reset event. Selection changes copy the
 * reason's description into Comment. Focus loads reasons when none exist yet. Load, reset and
 * drop-down close each post work to the UI thread that falls back to the first reason. A tap runs
 * the next-question command when it can execute.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Reflection.Metadata;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using CydaRel.Tracker.Avalonia;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class WorkTimeMatrixControl : UserControl
    {
        /// <summary>
        /// Resolved once in the constructor and shared by every handler below.
        /// </summary>
        private IWorkTimeMatrixActionViewModel _workMatrixActionViewModel;
        public WorkTimeMatrixControl()
        {
            InitializeComponent();
            _workMatrixActionViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IWorkTimeMatrixActionViewModel>();
            DataContext = _workMatrixActionViewModel;
            // Lets the view model ask the view to reselect the default reason.
            _workMatrixActionViewModel.BreakOptionsResetHandler += OnResetBreakOptions;
        }

        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BreakReason != null)
            {
                // Only items of type WorkMatrixViolationReasons reach the view model; any other
                // selection leaves it unchanged.
                if (BreakReason.SelectedItem is WorkMatrixViolationReasons && BreakReason.SelectedItem != null)
                {
                    _workMatrixActionViewModel.SelectedBreakReason = (WorkMatrixViolationReasons)BreakReason.SelectedItem;
                   
                    // Comment takes the reason's description, or null when it has none, and the
                    // old validation message is cleared so the new choice starts unflagged.
                    if (_workMatrixActionViewModel.SelectedBreakReason.Description !=null)
                        _workMatrixActionViewModel.Comment = _workMatrixActionViewModel.SelectedBreakReason.Description;
                    else
                        _workMatrixActionViewModel.Comment =null;

                    _workMatrixActionViewModel.ValidationMessage = null;
                }
            }
        }

        private void OnMouseCapturedComboBox(object sender, GotFocusEventArgs e)
        {
            // Reasons load only while the collection is empty, but RefreshCombobox runs on every
            // focus.
            if (_workMatrixActionViewModel.BreakReasonsCollection.Count == 0)
            {
                _workMatrixActionViewModel.LoadBreakReasons();
            }           
            _workMatrixActionViewModel.RefreshCombobox();
        }

        private void OnComboBoxLoaded(object? sender, RoutedEventArgs e)
        {
           // Builds the template before the posted reset sets a selection.
           BreakReason.ApplyTemplate();
            OnResetBreakOptionsInitialLoad();
        }

        private void OnResetBreakOptions(object? sender, EventArgs e)
        {
            // Posting runs the change on the UI thread whichever thread raises the event. The
            // first reason is selected and Comment cleared only when reasons exist.
            Dispatcher.UIThread.Post(() =>
            {                
                if (_workMatrixActionViewModel.BreakReasonsCollection != null && _workMatrixActionViewModel.BreakReasonsCollection.Count > 0)
                {
                    this.BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
                    _workMatrixActionViewModel.Comment = null;
                }
            });
        }

        private void OnResetBreakOptionsInitialLoad()
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (_workMatrixActionViewModel.BreakReasonsCollection != null && _workMatrixActionViewModel.BreakReasonsCollection.Count > 0)
                {
                    this.BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
                    _workMatrixActionViewModel.Comment = null;
                }
            });
        }

        /// <summary>
        /// Unlike the reset handlers, this selects the first reason immediately, without posting
        /// and without clearing Comment.
        /// </summary>
        public void OnApplyTemplate()
        {
            BreakReason.ApplyTemplate();
            this.BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
        }

        private void BreakReason_DropDownClosed(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // The fallback applies only when the drop-down closes with nothing selected; an
                // existing choice is kept.
                if (this.BreakReason.SelectedItem == null && _workMatrixActionViewModel.BreakReasonsCollection != null && _workMatrixActionViewModel.BreakReasonsCollection.Count > 0)
                {
                    this.BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
                    _workMatrixActionViewModel.Comment = null;
                }
            });
        }

        private void NextQuestionCommand(object sender, TappedEventArgs e)
        {
            // Reads the command from DataContext as the concrete class rather than through the
            // field. A tap is ignored when the type differs or CanExecute is false.
            if (DataContext is WorkTimeMatrixActionViewModel vm && vm.NextQuestionCommand.CanExecute(null))
            {
                vm.NextQuestionCommand.Execute(null);
            }
        }
    }
}
