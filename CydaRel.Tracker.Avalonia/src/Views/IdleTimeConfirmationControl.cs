/*
 * Connects an idle-time confirmation view model to a break-reason combo box, a search text box and
 * a description box. The constructor resolves the view model, a task wrapper and the in-memory
 * database from the Unity container, sets the view model as DataContext and subscribes to its
 * events. Choosing a break reason copies it into the view model, resets earlier answers, fills the
 * description and parses the reason's question JSON. Typing in the search box clears the selection
 * and forwards the text as a search, while pressing or focusing it reopens the drop-down. On macOS
 * the opened combo box popup gets its native window level set through the Objective-C runtime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Newtonsoft.Json;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views;

public partial class IdleTimeConfirmationControl : UserControl, IIdleTimeConfirmationControl
    {
        /// <summary>
        /// Shared by every handler below and also used as DataContext, so bindings and code-behind
        /// read and write one instance.
        /// </summary>
        private readonly IIdleTimeConfirmationViewModel _idleTimeConfirmationViewModel;
        private readonly ITaskWrapper _taskWrapper;
        private readonly InMemoryDb _inMemoryDb;
        private TextBox? BreakReasonsTextBox;
        
        public IdleTimeConfirmationControl()
        {
            // Runs first so the named controls exist before any handler touches them.
            InitializeComponent();
            
            _idleTimeConfirmationViewModel =
                ApplicationUnityConfig.UnityContainer.Resolve<IIdleTimeConfirmationViewModel>();

            // The Tapped handlers only run commands when this object is the concrete
            // IdleTimeConfirmationViewModel.
            DataContext = _idleTimeConfirmationViewModel;

            _idleTimeConfirmationViewModel.IdleConfirmationCompletedHandler += OnIdleTimeConfirmed;
            _idleTimeConfirmationViewModel.IdleConfirmationAsWorkingHandler +=
                OnIdleConfirmationAsWorkingEventHandler;
            
            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            _inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<InMemoryDb>();
                
            // Reacts only to AbilityToSelectBreakReasons changes: it blocks the raising thread for
            // 50 ms, then re-hooks the search box pointer handler.
            _idleTimeConfirmationViewModel.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IIdleTimeConfirmationViewModel.AbilityToSelectBreakReasons))
                {
                    Thread.Sleep(50);
                    RefreshBreakReasonComboBoxHandler();
                }
            };
        }

        /// <summary>
        /// Moves focus on the UI thread through the task wrapper. When the server config allows
        /// break reasons, the combo box gets focus; otherwise the description box does.
        /// </summary>
        private void OnIdleConfirmationAsWorkingEventHandler(object? sender, IdleLogEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("Focusing Idle time confirmation text box", () =>
            {
                if (_inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectBreakReasons)
                {
                    BreakReason.Focus(); // Focus to select Break Reason.
                }
                else
                {
                    CompleteWorkingTimeDescription.Focus(); // Focus to add description.    
                }
            });
        }

        /// <summary>
        /// Resets inputs after confirmation. With three reasons and selection enabled, reason [0]
        /// is selected; with an empty or null list, or selection disabled, the selection becomes
        /// null.
        /// </summary>
        private void OnIdleTimeConfirmed(object? sender, EventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                CompleteWorkingTimeDescription.Text = string.Empty;
                ObservableCollection<BreakReasonsModel>? breakReasonsCollection = _idleTimeConfirmationViewModel.BreakReasonsCollection;
                BreakReason.SelectedItem = (breakReasonsCollection != null && breakReasonsCollection.Count > 0 && _idleTimeConfirmationViewModel.AbilityToSelectBreakReasons ? breakReasonsCollection[0] : null);
            });
        }

        private void OnDescriptionChanged(object? sender, TextChangedEventArgs e)
        {
            // Keeps the view model's WorkDescription in step with each edit of the description
            // box.
            _idleTimeConfirmationViewModel.WorkDescription = CompleteWorkingTimeDescription.Text;
        }

        private void OnBreakOptionsSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("BreakOptions Selection Changed", () =>
            {
                // The pattern match skips a null selection, such as the one set by
                // TextBox_TextChanged.
                if (BreakReason.SelectedItem is BreakReasonsModel breakReason)
                {
                    // Gives the view model a new object holding the same six fields rather than
                    // the list item itself.
                    _idleTimeConfirmationViewModel.SelectedBreakReason = new BreakReasonsModel
                    {
                        Id = breakReason.Id,
                        BreakReason = breakReason.BreakReason,
                        Description = breakReason.Description,
                        IsWorking = breakReason.IsWorking,
                        IsProductive = breakReason.IsProductive,
                        QuestionJson = breakReason.QuestionJson // Copy QuestionJson
                    };
                    // Drops the validation message and the answers given for the previously chosen
                    // reason.
                    _idleTimeConfirmationViewModel.CompleteWorkingValidationMessage = null;
                    _idleTimeConfirmationViewModel.LocalBreakOptionResponseModel.Clear();

                    // True only when the chosen reason's Id equals OthersBreakReasonId.
                    _idleTimeConfirmationViewModel.IsOtherOptionSelected =
                        _idleTimeConfirmationViewModel.SelectedBreakReason.Id ==
                        _idleTimeConfirmationViewModel.OthersBreakReasonId;

                    // A predefined description pre-fills both the view model and the box.
                    // Otherwise both are cleared so text from the previous reason does not carry
                    // over.
                    if (!string.IsNullOrEmpty(_idleTimeConfirmationViewModel.SelectedBreakReason.Description))
                    {
                        _idleTimeConfirmationViewModel.WorkDescription =
                            _idleTimeConfirmationViewModel.SelectedBreakReason.Description;
                        CompleteWorkingTimeDescription.Text = _idleTimeConfirmationViewModel.WorkDescription;
                    }
                    else
                    {
                        _idleTimeConfirmationViewModel.WorkDescription = null;
                        CompleteWorkingTimeDescription.Text = string.Empty;
                    }
                    
                    if (!string.IsNullOrWhiteSpace(_idleTimeConfirmationViewModel.SelectedBreakReason.QuestionJson))
                    {
                        try
                        {
                            // Expects a JSON array of BreakQuestion. A JSON null becomes an empty
                            // collection. On a parse error, the catch leaves the earlier questions
                            // and index as they were.
                            var questions =
                                JsonConvert.DeserializeObject<List<BreakQuestion>>(_idleTimeConfirmationViewModel
                                    .SelectedBreakReason.QuestionJson);
                            _idleTimeConfirmationViewModel.CurrentBreakQuestions =
                                new ObservableCollection<BreakQuestion>(questions ??
                                                                        new List<BreakQuestion>());
                            // The question index restarts at 0 for each newly chosen reason.
                            _idleTimeConfirmationViewModel.CurrentQuestionIndex =
                                0; // Start from the first question
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        _idleTimeConfirmationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>(); // Ensure it's empty when no questions exist
                    }
                    
                    // Setting text to string textbox when is selected from the dropdown
                    SearchTextBox.Text = _idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
                    // The net result is that the combo box is hidden and the search box is
                    // visible, showing the chosen reason's name.
                    SearchTextBox.IsVisible = false;
                    BreakReason.IsVisible = false;
                    SearchTextBox.IsVisible = true;
                }
            });
        }
        
        /// <summary>
        /// Posts to the UI thread a TemplateApplied subscription that attaches the pointer-press
        /// handler to the search box.
        /// </summary>
        private void RefreshBreakReasonComboBoxHandler()
        {
            Dispatcher.UIThread.Post(() =>
            {
                BreakReason.TemplateApplied += (_, e) =>
                {
                    // Tunnel routing lets textBox_PreviewMouseDown run before the text box handles
                    // the press itself.
                    SearchTextBox?.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
                };
            });
        }
        
        /// <summary>
        /// When the drop-down closes with nothing selected, the search box goes back to the last
        /// chosen reason's name and the combo box is hidden.
        /// </summary>
        private void OnDropDownClosed(object sender, EventArgs e)
        {
            if (BreakReason.SelectedItem == null || BreakReason.SelectedItem == (object)"")
            {
                SearchTextBox.Text = _idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
                SearchTextBox.IsVisible = false;
                SearchTextBox.IsVisible = true;
                BreakReason.IsVisible = false;
            }
        }
        
        /// <summary>
        /// Forces the template to apply on load so the search box can get its pointer handler right
        /// away.
        /// </summary>
        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                comboBox.ApplyTemplate();
                SearchTextBox?.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
            }
        }
        
        /// <summary>
        /// Removing and then adding TextChanged keeps a single subscription if the template is
        /// applied again.
        /// </summary>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            this.BreakReason.ApplyTemplate();

            if (SearchTextBox != null)
            {
                SearchTextBox.AddHandler(InputElement.PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
                SearchTextBox.TextChanged -= TextBox_TextChanged;
                SearchTextBox.TextChanged += TextBox_TextChanged;
                BreakReasonsTextBox = SearchTextBox;
            }
        }
        
        /// <summary>
        /// Opens the drop-down through ComboBoxDropDown.ShowAndOpen and empties the search text.
        /// The empty text then raises TextChanged, which clears the selection and searches with an
        /// empty string.
        /// </summary>
        private void textBox_PreviewMouseDown(object? sender, PointerPressedEventArgs e)
        {
            ComboBoxDropDown.ShowAndOpen(BreakReason);
            SearchTextBox.Text = "";
        }

        /// <summary>
        /// Loads break reasons lazily on focus, only while WorkingTypeBreakReasonsCollection is
        /// still empty.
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
        
        /// <summary>
        /// Does the same work as a pointer press, but posted so it runs after the focus change
        /// completes.
        /// </summary>
        private void TextBox_GotFocus(object? sender, RoutedEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                ComboBoxDropDown.ShowAndOpen(BreakReason);
                SearchTextBox.Text = "";
            });
        }

        /// <summary>
        /// Each edit clears the selection, then passes the box's current text to
        /// ApplySearchForBreakOptions.
        /// </summary>
        private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                BreakReason.SelectedItem = null;
                if (sender is TextBox textBox)
                {
                    var searchText = textBox.Text;
                    _idleTimeConfirmationViewModel.ApplySearchForBreakOptions(searchText);
                }
            });
        }
        
        /// <summary>
        /// The tap runs the command only when DataContext is IdleTimeConfirmationViewModel and
        /// CanExecute(null) is true; otherwise the tap is ignored. The three handlers below follow
        /// the same rule.
        /// </summary>
        private void WorkingCommandTapped(object sender, TappedEventArgs e)
        {
            if (DataContext is IdleTimeConfirmationViewModel vm)
            {
                if (vm.WorkingCommand.CanExecute(null))
                    vm.WorkingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same guard as WorkingCommandTapped, applied to NotWorkingCommand.
        /// </summary>
        private void NotWorkingCommandTapped(object sender, TappedEventArgs e)
        {
            if (DataContext is IdleTimeConfirmationViewModel vm)
            {
                if (vm.NotWorkingCommand.CanExecute(null))
                    vm.NotWorkingCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same guard, applied to EnableIdleSplitScreenCommand.
        /// </summary>
        private void OnEnableIdleSplitScreenCommand(object sender, TappedEventArgs e)
        {
            if (DataContext is IdleTimeConfirmationViewModel vm)
            {
                if (vm.EnableIdleSplitScreenCommand.CanExecute(null))
                    vm.EnableIdleSplitScreenCommand.Execute(null);
            }
        }
        
        /// <summary>
        /// Same guard, applied to SubmitAwayTimeTimeCommand.
        /// </summary>
        private void OnSubmitAwayTimeTimeCommand(object sender, TappedEventArgs e)
        {
            if (DataContext is IdleTimeConfirmationViewModel vm)
            {
                if (vm.SubmitAwayTimeTimeCommand.CanExecute(null))
                    vm.SubmitAwayTimeTimeCommand.Execute(null);
            }
        }


        /// <summary>
        /// Binds Objective-C runtime calls from libobjc. sel_registerName returns the selector for
        /// a name, and objc_msgSend sends that selector to a native object with one int argument.
        /// </summary>
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
        private static extern IntPtr sel_registerName(string selector);
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern void objc_msgSend(IntPtr receiver, IntPtr selector, int level);
        /// <summary>
        /// Acts on macOS only. Posting at Background priority lets the opened popup appear in the
        /// visual tree before the first Popup descendant is looked up.
        /// </summary>
        private void OnComboBoxOpened(object? sender, EventArgs e)
        {
            if(OperatingSystem.IsMacOS())
            {
                if (sender is ComboBox comboBox)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        var popup = comboBox.GetVisualDescendants()
                            .OfType<Popup>()
                            .FirstOrDefault();

                        if (popup != null)
                        {
                            SetPopupWindowLevel(popup);
                        }
                    }, DispatcherPriority.Background);
                }
            }
        }
        
        /// <summary>
        /// Sends setLevel: with 1002 to the popup's native window. Any exception is written to the
        /// console instead of escaping into the dispatcher.
        /// </summary>
        private void SetPopupWindowLevel(Popup popup)
        {
            try
            {
                if (OperatingSystem.IsMacOS())
                {
                    // Both the OperatingSystem and RuntimeInformation checks must report macOS
                    // before any native call is made.
                    if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        return;

                    // Nothing is sent if the host is not a PopupRoot or no platform handle is
                    // available.
                    var popupRoot = popup?.Host as PopupRoot;
                    if (popupRoot != null)
                    {
                        var windowHandle = popupRoot.TryGetPlatformHandle();
                        if (windowHandle != null)
                        {
                            IntPtr selectorHandle = sel_registerName("setLevel:");
                            objc_msgSend(windowHandle.Handle, selectorHandle, 1002);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error setting popup level: {ex}");
            }
        }
    }
