/*
 * Turns pointer presses on this control's borders and images into command calls on a tracking view
 * model, which the constructor takes from the application's Unity container. Border presses pick a
 * command by the border's Tag string, while the resume and pause images each call a fixed command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using System;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class PauseOrResumeControl : UserControl, IPauseOrResumeControl
    {
        public PauseOrResumeControl()
        {
            AvaloniaXamlLoader.Load(this);
            // The XAML is loaded before the data context is set, and every handler reads it back,
            // doing nothing if it is not the expected type.
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is not Border border)
                return;

            // Only left-button presses act; other buttons are ignored.
            if (!e.GetCurrentPoint(border).Properties.IsLeftButtonPressed)
                return;

            if (DataContext is not ITrackingRepresentationViewModel viewModel)
                return;

            var minutes = border.Tag as string;

            if (minutes != null)
            {
                // Only the Tags "30" and "15" reach Int32.Parse, so the parse cannot fail; a Tag
                // of "15" resumes after 15. A null or unmatched Tag does nothing.
                if (minutes == "30" || minutes == "15")
                {
                    viewModel.ResumeAfterAPeriodCommand.Execute(Int32.Parse(minutes));
                }
                else if (minutes == "TakeBreak")
                {
                    viewModel.TakeBreakCommand.Execute(null);
                }
                else if (minutes == "Finish")
                {
                    viewModel.FinishCommand.Execute(null);
                }
            }
        }

        private void ResumeImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Acts only when the data context is the concrete TrackingRepresentationViewModel;
            // otherwise the press is ignored.
            if (DataContext is TrackingRepresentationViewModel viewModel)
                viewModel.ResumeCommand.Execute(null);
        }

        private void PauseImage_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is TrackingRepresentationViewModel viewModel)
                viewModel.PauseCommand.Execute(null);
        }
    }
}
