/*
 * A navigation strip of tappable borders that highlights one option and asks the shared tracking
 * view model to load the matching page. The constructor resolves view models from the Unity
 * container, makes the tracking view model the data context, and subscribes to switch-view and
 * settings events. Border lookup and the first Home selection are posted to the UI thread, and
 * SelectBorder works from the list that this posted step builds. Each tap handler first restyles
 * the strip through SelectBorder and then calls one load method on the view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class TrackerOptionsControl : UserControl, ITrackerOptionsControl
{
    private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
    private readonly ITaskWrapper _taskWrapper;
    /// <summary>
    /// Rebuilt from scratch on every InitializeRadioBorders run, and holds only the borders that
    /// FindControl locates, so a name missing from the markup is skipped.
    /// </summary>
    private List<Border> _radioBorders;
    /// <summary>
    /// The border highlighted most recently, or null before any selection; OnRefreshViews reapplies
    /// it.
    /// </summary>
    private Border? _selectedBorder;

    public TrackerOptionsControl()
    {
        InitializeComponent();
        InitializeRadioBorders();
        _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
        _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
        var _trackerInteractiveViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
        DataContext = _trackingRepresentationViewModel;
        // Both switch events go to the same handler, which moves the highlight back to Home and
        // reloads timer details.
        _trackerInteractiveViewModel.SwitchViewHandler += OnSwitchViewHandler;
        _trackingRepresentationViewModel.SwitchToHomeViewEventHandler += OnSwitchViewHandler;
        // A settings change can show or hide tabs: the tab of the page shown stays highlighted.
        _trackingRepresentationViewModel.BreakOptionsEnableHandler += OnRefreshViews;
    }

    private void OnRefreshViews(object? sender, EventArgs e)
    {
        // Selecting again after a settings change restyles the strip for the new visibility,
        // because SelectBorder resets only visible borders; Home is the fallback when nothing has
        // been selected yet.
        Dispatcher.UIThread.Post(() => SelectBorder(_selectedBorder ?? this.FindControl<Border>("HomeBorder")!));
    }

    private void OnSwitchViewHandler(object? sender, EventArgs e)
    {
        InitializeRadioBorders();
        _trackingRepresentationViewModel.LoadTimerDetails();
    }

    private void InitializeRadioBorders()
    {
        Dispatcher.UIThread.Post(() =>
        {
            // A new list, rather than an appended one, keeps repeated switch events from adding
            // the same border twice.
            _radioBorders = new List<Border>();

            var borderNames = new[]
            {
                "HomeBorder", "SummaryBorder", "AppSummaryBorder",
                "EventsBorder", "SettingsBorder","MyActivityBorder" ,"HelpBorder"
            };

            foreach (var name in borderNames)
            {
                var border = this.FindControl<Border>(name);
                if (border != null)
                {
                    _radioBorders.Add(border);
                }
            }

            SelectBorder(this.FindControl<Border>("HomeBorder")); // Select HomeBorder first
        });
       
    }

    private void SelectBorder(Border borderToSelect)
    {
        // Remove SelectedOptionStyle class from all visible borders
        foreach (var border in _radioBorders.Where(b => b.IsVisible))
        {
            border.Classes.Remove("SelectedOptionStyle");
            // The Help border keeps its own unselected style instead of the shared one.
            if (border.Name == "HelpBorder")
                border.Classes.Add("TrackerOptionsHelpBorderStyle");
            else
                border.Classes.Add("TrackerOptionsBorderStyle");

            // Update TextBlock styles to default
            if (border.Child is TextBlock textBlock)
            {
                textBlock.Classes.Remove("SelectedOptionStyle");
                // The text block is matched by its displayed label, so renaming "More" makes it
                // fall back to the shared text style.
                if (textBlock.Text == "More")
                    textBlock.Classes.Add("TrackerOptionsHelpTextBlockStyle");
                else
                    textBlock.Classes.Add("TrackerOptionsTextBlockStyle");
            }
        }

        // Set SelectedBorder for the passed border
        borderToSelect.Classes.Clear();
        // The Clear just before this removes every class, including the default style classes, so
        // the selected border carries only this one.
        borderToSelect.Classes.Add("SelectedOptionStyle");
        _selectedBorder = borderToSelect;

        // Set SelectedBorder for the TextBlock
        if (borderToSelect.Child is TextBlock selectedTextBlock)
        {
            // Both default classes are removed because which one is present depends on the label
            // chosen in the loop above.
            selectedTextBlock.Classes.Remove("TrackerOptionsTextBlockStyle");
            selectedTextBlock.Classes.Remove("TrackerOptionsHelpTextBlockStyle");
            selectedTextBlock.Classes.Add("SelectedOptionStyle");
        }
    }

    /// <summary>
    /// Every tap handler follows the same order: highlight the tapped border, then ask the view
    /// model to load its page.
    /// </summary>
    private void OnHomeClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("HomeBorder"));
        _trackingRepresentationViewModel.LoadTimerDetails();
    }

    private void OnAppSummaryClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("AppSummaryBorder"));
        _trackingRepresentationViewModel.LoadAppSummaryDetails();
    }

    private void OnEventsClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("EventsBorder"));
        _trackingRepresentationViewModel.LoadEventsDetails();
    }

    private void OnSettingsClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("SettingsBorder"));
        _trackingRepresentationViewModel.LoadSettings();
    }

    private void OnMyActivityClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("MyActivityBorder"));
        _trackingRepresentationViewModel.LoadActivityDetails();
    }
    /// <summary>
    /// The Help border loads the "more options" page rather than a details page.
    /// </summary>
    private void OnHelpClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("HelpBorder"));
        _trackingRepresentationViewModel.LoadMoreOptions();
    }

    private void OnSummaryClicked(object? sender, TappedEventArgs e)
    {
        SelectBorder(this.FindControl<Border>("SummaryBorder"));
        _trackingRepresentationViewModel.LoadSummaryDetails();
    }
}
