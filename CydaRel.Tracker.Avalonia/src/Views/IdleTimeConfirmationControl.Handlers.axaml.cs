/*
 * Code-behind for an idle-time confirmation panel. It resolves its view model from the shared
 * Unity container, makes it the DataContext, and listens to its events to reset or focus the
 * inputs. It also passes user input back into the view model: description text, break-reason
 * search text, the chosen reason and button taps. Break reasons are picked through a search text
 * box laid over a combo box. Pressing the box opens the list and clears the text, typing filters
 * the options, and choosing an item copies it into the view model and hides the list behind the
 * reason's name. Most UI changes are posted to the dispatcher, and on macOS the opened popup's
 * native window level is raised.
 */
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class IdleTimeConfirmationControl : UserControl, IIdleTimeConfirmationControl
{
    /// <summary>
    /// Resolved once in the constructor and also set as DataContext. The handlers use this field
    /// directly, while the tap handlers check DataContext instead.
    /// </summary>
    private readonly IIdleTimeConfirmationViewModel? _idleTimeConfirmationViewModel;
    private readonly ITaskWrapper? _taskWrapper;
    private readonly InMemoryDb? _inMemoryDb;
    /// <summary>
    /// Set only in OnApplyTemplate, once the search text box has been found and its handlers
    /// attached.
    /// </summary>
    private TextBox BreakReasonsTextBox;

    public IdleTimeConfirmationControl()
    {
        InitializeComponent();
        // Resolution must come before DataContext is set and before the event subscriptions below,
        // which all use this instance.
        _idleTimeConfirmationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IIdleTimeConfirmationViewModel>();
        DataContext = _idleTimeConfirmationViewModel;
        _idleTimeConfirmationViewModel.IdleConfirmationCompletedHandler += OnIdleTimeConfirmed;
        _idleTimeConfirmationViewModel.IdleConfirmationAsWorkingHandler += OnIdleConfirmationAsWorkingEventHandler;
        _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
        _inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<InMemoryDb>();

        // When the view model raises a change for AbilityToSelectBreakReasons, the raising thread
        // pauses 50 ms. It then queues a refresh of the combo box's pointer hookup.
        _idleTimeConfirmationViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == "AbilityToSelectBreakReasons")
            {
                System.Threading.Thread.Sleep(50);
                RefreshBreakReasonComboBoxHandler();
            }
        };
    }

    /// <summary>
    /// Focus changes run through the task wrapper's UI-thread call. The choice between the two
    /// controls comes from the server config in the in-memory database, not from the view model.
    /// </summary>
    private void OnIdleConfirmationAsWorkingEventHandler(object? sender, IdleLogEventArgs e)
    {
        _taskWrapper.ExecuteFunctionInUiThread("Focusing Idle time confirmation text box", () =>
        {
            if (_inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectBreakReasons)
            {
                BreakReason.Focus();
            }
            else
            {
                CompleteWorkingTimeDescription.Focus();
            }
        });
    }

    /// <summary>
    /// Resets the inputs after a confirmation. The description is cleared, and the selection
    /// becomes the first break reason only when selection is allowed and the collection is
    /// non-empty. For example, three reasons give item 0, and an empty or null collection gives
    /// null.
    /// </summary>
    private void OnIdleTimeConfirmed(object sender, EventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            CompleteWorkingTimeDescription.Text = string.Empty;
            var breakReasonsCollection = _idleTimeConfirmationViewModel.BreakReasonsCollection;
            BreakReason.SelectedItem = _idleTimeConfirmationViewModel.AbilityToSelectBreakReasons && breakReasonsCollection != null && breakReasonsCollection.Count > 0
                ? breakReasonsCollection[0]
                : null;
        });
    }

    /// <summary>
    /// Mirrors the box into the view model on every text change, including the Text assignments
    /// made by the selection handler.
    /// </summary>
    private void OnDescriptionChanged(object? sender, TextChangedEventArgs e)
    {
        _idleTimeConfirmationViewModel.WorkDescription = CompleteWorkingTimeDescription.Text;
    }

    /// <summary>
    /// Any selection that is not a BreakReasonsModel is ignored. A matching item is copied into a
    /// new model, so the view model's SelectedBreakReason is a separate instance from the list
    /// item.
    /// </summary>
    private void OnBreakOptionsSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        _taskWrapper.ExecuteFunctionInUiThread("BreakOptions Selection Changed", () =>
        {

        if (BreakReason.SelectedItem != null)
        {
            var selectedItem = BreakReason.SelectedItem as BreakReasonsModel;
            if (selectedItem != null)
            {
                _idleTimeConfirmationViewModel.SelectedBreakReason = new BreakReasonsModel
                {
                    Id = selectedItem.Id,
                    BreakReason = selectedItem.BreakReason,
                    Description = selectedItem.Description,
                    IsWorking = selectedItem.IsWorking,
                    IsProductive = selectedItem.IsProductive,
                    QuestionJson = selectedItem.QuestionJson
                };
                // Choosing a new reason clears the earlier validation message and the earlier
                // answers.
                _idleTimeConfirmationViewModel.CompleteWorkingValidationMessage = null;

                _idleTimeConfirmationViewModel.LocalBreakOptionResponseModel.Clear();
                // The "other" case is found only by comparing the reason's Id with
                // OthersBreakReasonId.
                _idleTimeConfirmationViewModel!.IsOtherOptionSelected = _idleTimeConfirmationViewModel.SelectedBreakReason.Id == _idleTimeConfirmationViewModel.OthersBreakReasonId;

                // A reason with a description pre-fills the work description. Otherwise the
                // description is reset.
                if (!string.IsNullOrEmpty(_idleTimeConfirmationViewModel.SelectedBreakReason.Description))
                {
                    _idleTimeConfirmationViewModel.WorkDescription = _idleTimeConfirmationViewModel.SelectedBreakReason.Description;
                    CompleteWorkingTimeDescription.Text = _idleTimeConfirmationViewModel.WorkDescription;
                }
                else
                {
                    _idleTimeConfirmationViewModel.WorkDescription = null;
                    CompleteWorkingTimeDescription.Text = string.Empty;
                }
                
                // Parse the questions for the selected reason
                if (!string.IsNullOrWhiteSpace(_idleTimeConfirmationViewModel.SelectedBreakReason.QuestionJson))
                {
                    // A JSON text of null gives an empty question list. If parsing throws, the
                    // exception is caught and CurrentBreakQuestions and CurrentQuestionIndex keep
                    // their earlier values.
                    try
                    {
                        var questions = JsonConvert.DeserializeObject<List<BreakQuestion>>(_idleTimeConfirmationViewModel.SelectedBreakReason.QuestionJson);
                        _idleTimeConfirmationViewModel.CurrentBreakQuestions = new System.Collections.ObjectModel.ObservableCollection<BreakQuestion>(questions ?? new List<BreakQuestion>());
                        // Each newly chosen reason starts at its first question.
                        _idleTimeConfirmationViewModel.CurrentQuestionIndex = 0;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    _idleTimeConfirmationViewModel.CurrentBreakQuestions = new System.Collections.ObjectModel.ObservableCollection<BreakQuestion>();
                }

                // This assignment also raises TextChanged on the search box. That queues a clear
                // of SelectedItem and a search using the reason's name, and the null selection
                // that follows is ignored by this handler.
                SearchTextBox.Text = _idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
                SearchTextBox.IsVisible = false;
                BreakReason.IsVisible = false;
                SearchTextBox.IsVisible = true;
            }
        }
        });
    }

    /// <summary>
    /// Adds a TemplateApplied subscription, so the tunnel pointer handler is attached the next time
    /// the combo box template is applied. Each call adds one more subscription.
    /// </summary>
    private void RefreshBreakReasonComboBoxHandler()
    {
        Dispatcher.UIThread.Post(() =>
        {
            BreakReason.TemplateApplied += (_, _) =>
            {
                var textBox = SearchTextBox;
                if (textBox != null)
                    textBox.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
            };
        });
    }

    /// <summary>
    /// When the list closes with nothing selected, the search box again shows the reason chosen
    /// earlier and the combo box is hidden. This reads SelectedBreakReason, so a reason must
    /// already have been chosen.
    /// </summary>
    private void OnDropDownClosed(object? sender, EventArgs e)
    {
        if (BreakReason.SelectedItem == null || BreakReason.SelectedItem == "")
        {
            SearchTextBox.Text = _idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
            SearchTextBox.IsVisible = false;
            SearchTextBox.IsVisible = true;
            BreakReason.IsVisible = false;
        }
    }

    /// <summary>
    /// Forces the template when the combo box loads so the press handler is on the search box
    /// before the first click.
    /// </summary>
    private void OnComboBoxLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            comboBox.ApplyTemplate();
            var textBox = SearchTextBox;
            if (textBox != null)
                textBox.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
        }
    }

    /// <summary>
    /// The Tunnel strategy lets the handler see a press before the text box handles it. Removing
    /// and then re-adding TextChanged keeps exactly one subscription if the template is applied
    /// more than once.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        BreakReason.ApplyTemplate();
        var textBox = SearchTextBox;
        if (textBox != null)
        {
            textBox.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
            textBox.TextChanged -= TextBox_TextChanged;
            textBox.TextChanged += TextBox_TextChanged;
            BreakReasonsTextBox = textBox;
        }
    }

    /// <summary>
    /// A press shows and opens the list and empties the text. Through TextChanged this also clears
    /// the selection and searches with empty text.
    /// </summary>
    private void textBox_PreviewMouseDown(object sender, PointerPressedEventArgs e)
    {
        BreakReason.IsVisible = true;
        BreakReason.IsDropDownOpen = true;
        SearchTextBox.Text = "";
    }

    /// <summary>
    /// Break reasons are loaded lazily on focus, and only while the working-type collection is
    /// empty.
    /// </summary>
    private void OnMouseCapturedComboBox(object? sender, GotFocusEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (_idleTimeConfirmationViewModel.WorkingTypeBreakReasonsCollection.Count == 0) 
            { 
                _idleTimeConfirmationViewModel.LoadBreakReasons();
            }
        });
    }

    private void TextBox_GotFocus(object? sender, RoutedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            BreakReason.IsDropDownOpen = true;
            SearchTextBox.Text = "";
        });
    }

    /// <summary>
    /// Posted to the UI thread; sender is captured by the closure. Clearing SelectedItem makes the
    /// typed text act as a filter rather than leaving a stale item selected.
    /// </summary>
    private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var textBox = sender as TextBox;
            BreakReason.SelectedItem = null;
            if (textBox != null)
            {
                _idleTimeConfirmationViewModel.ApplySearchForBreakOptions(textBox.Text);
            }
        });
    }

    /// <summary>
    /// Each tap handler runs its command only when DataContext is the concrete
    /// IdleTimeConfirmationViewModel and CanExecute(null) is true. Otherwise the tap does nothing.
    /// </summary>
    private void WorkingCommandTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is IdleTimeConfirmationViewModel viewModel && viewModel!.WorkingCommand.CanExecute(null))
        {
            viewModel!.WorkingCommand.Execute(null);
        }
    }

    private void NotWorkingCommandTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is IdleTimeConfirmationViewModel viewModel && viewModel.NotWorkingCommand.CanExecute(null))
        {
            viewModel.NotWorkingCommand.Execute(null);
        }
    }

    private void OnEnableIdleSplitScreenCommand(object? sender, TappedEventArgs e)
    {
        if (DataContext is IdleTimeConfirmationViewModel viewModel && viewModel.EnableIdleSplitScreenCommand.CanExecute(null))
        {
            viewModel!.EnableIdleSplitScreenCommand.Execute(null);
        }
    }

    private void OnSubmitAwayTimeTimeCommand(object? sender, TappedEventArgs e)
    {
        if (DataContext is IdleTimeConfirmationViewModel viewModel && viewModel.SubmitAwayTimeTimeCommand.CanExecute(null))
        {
            viewModel!.SubmitAwayTimeTimeCommand.Execute(null);
        }
    }

    /// <summary>
    /// Runs only on macOS. The popup lookup is posted at Background priority, so it runs after
    /// higher-priority dispatcher work queued by the opening.
    /// </summary>
    private void OnComboBoxOpened(object? sender, EventArgs e)
    {
        if(OperatingSystem.IsMacOS())
        {
            if (sender is ComboBox comboBox)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    var popup = comboBox.GetVisualDescendants().OfType<Popup>().FirstOrDefault();
                    if (popup != null)
                    {
                        SetPopupWindowLevel(popup);
                    }
                }, DispatcherPriority.Background);
            }

        }
        
    }

    /// <summary>
    /// Objective-C runtime imports: sel_registerName turns a selector name into a selector pointer,
    /// and objc_msgSend sends that selector to an object with one int argument.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
    internal static extern IntPtr SelRegisterName(string selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    internal static extern void ObjcMsgSend(IntPtr receiver, IntPtr selector, int level);

    /// <summary>
    /// Gets the popup root's native window handle and sends it setLevel: with 1002. Nothing happens
    /// if the host is not a PopupRoot or no handle is returned, and exceptions are written to the
    /// console.
    /// </summary>
    private void SetPopupWindowLevel(Popup popup)
    {
        if (OperatingSystem.IsMacOS())
        {
            // Both OS checks must pass before any native call is made.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return;
            }

            try
            {
                if (popup?.Host is PopupRoot popupRoot)
                {
                    IPlatformHandle? handle = popupRoot.TryGetPlatformHandle();
                    if (handle?.Handle is IntPtr nsWindowPtr)
                    {
                        IntPtr selector = SelRegisterName("setLevel:");
                        ObjcMsgSend(nsWindowPtr, selector, 1002);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error setting popup level: {ex}");
            }
        }
    }
}
