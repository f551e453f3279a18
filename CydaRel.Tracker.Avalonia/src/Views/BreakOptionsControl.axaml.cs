/*
 * Lets the user pick a break reason from a searchable drop-down, then answer that reason's
 * questions or type a description, all through one tracking view model taken from the Unity
 * container. A search text box sits in front of the combo box. Pressing or focusing it opens the
 * drop-down and clears the text, and typing filters the list through ApplySearchForBreakOptions.
 * Choosing an item copies it into SelectedBreakReason, parses its QuestionJson into
 * CurrentBreakQuestions and shows the name back in the search box. The view model's reset event
 * puts the first reason back, and on macOS the opened popup's native window level is raised
 * through the Objective-C runtime.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Avalonia.Input;
using Newtonsoft.Json;
using Unity;

namespace CydaRel.Tracker.Avalonia.ViewComponent.Views
{
    public partial class BreakOptionsControl : UserControl, IBreakOptionsControl
    {
        /// <summary>
        /// The same instance becomes the DataContext, so markup bindings and these handlers read
        /// and write shared state.
        /// </summary>
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
        private TextBox BreakReasonsTextBox;
        /// <summary>
        /// Runs a labelled delegate on the UI thread; only the selection handler uses it.
        /// </summary>
        private readonly ITaskWrapper _taskWrapper;

        public BreakOptionsControl()
        {
            InitializeComponent();

            // Resolved from the static application container inside the constructor, so the
            // control keeps a parameterless constructor.
            _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();

            DataContext = _trackingRepresentationViewModel;

            // Lets the view model ask this control to restore its default selection.
            _trackingRepresentationViewModel.BreakOptionsResetHandler += OnResetBreakOptions;
        }

        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("BreakOptions Selection Changed", () =>
            {
                if (BreakReason.SelectedItem is BreakReasonsModel selectedItem)
                {
                    // A copy is stored, so later edits to Description from the reason box change
                    // the copy and not the item held in the list.
                    _trackingRepresentationViewModel.SelectedBreakReason = new BreakReasonsModel
                    {
                        Id = selectedItem.Id,
                        BreakReason = selectedItem.BreakReason,
                        Description = selectedItem.Description,
                        IsWorking = selectedItem.IsWorking,
                        IsProductive = selectedItem.IsProductive,
                        QuestionJson = selectedItem.QuestionJson
                    };

                    // A new pick drops the old validation message and any answers given for the
                    // previous reason.
                    _trackingRepresentationViewModel.BreakOptionValidationMessage = null;

                    _trackingRepresentationViewModel.LocalBreakOptionResponseModel.Clear();

                    // True only when the chosen id equals OthersBreakReasonId.
                    _trackingRepresentationViewModel.IsOtherOptionSelected =
                        _trackingRepresentationViewModel.SelectedBreakReason.Id == _trackingRepresentationViewModel.OthersBreakReasonId;

                    // A null or empty description becomes null on the model and an empty box.
                    // Setting the box's text can raise OnReasonChanged, which clears
                    // CurrentBreakQuestions, so the questions are filled in only after this step.
                    if (!string.IsNullOrEmpty(_trackingRepresentationViewModel.SelectedBreakReason.Description))
                    {
                        _trackingRepresentationViewModel.SelectedBreakReason.Description = _trackingRepresentationViewModel.SelectedBreakReason.Description;
                        ReasonTextBox.Text = _trackingRepresentationViewModel.SelectedBreakReason.Description;
                    }
                    else
                    {
                        _trackingRepresentationViewModel.SelectedBreakReason.Description = null;
                        ReasonTextBox.Text = string.Empty;
                    }

                    if (!string.IsNullOrWhiteSpace(_trackingRepresentationViewModel.SelectedBreakReason.QuestionJson))
                    {
                        try
                        {
                            // A JSON array of two question objects gives two BreakQuestion items.
                            // The text "null" deserializes to null, which the posted code turns
                            // into an empty collection.
                            var questions = JsonConvert.DeserializeObject<List<BreakQuestion>>(_trackingRepresentationViewModel.SelectedBreakReason.QuestionJson);

                            // Queued on the UI thread after the current work; the index goes back
                            // to 0 so the first question is shown.
                            Dispatcher.UIThread.Post(() =>
                            {
                                _trackingRepresentationViewModel.CurrentBreakQuestions =
                                  new ObservableCollection<BreakQuestion>(questions ?? new List<BreakQuestion>());

                                _trackingRepresentationViewModel.CurrentQuestionIndex = 0;
                            });
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else
                    {
                        // A reason without questions gets a fresh empty collection rather than
                        // keeping the previous reason's questions.
                        _trackingRepresentationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
                    }

                    // Setting this text raises TextBox_TextChanged, which later clears the combo
                    // selection and filters the list by the chosen name; the combo box is hidden
                    // and the search box shown in its place.
                    SearchTextBox.Text = _trackingRepresentationViewModel.SelectedBreakReason.BreakReason;
                    SearchTextBox.IsVisible = false;
                    BreakReason.IsVisible = false;
                    SearchTextBox.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// The description box shows only while there are no questions. Typing here keeps
        /// SelectedBreakReason.Description equal to the typed text.
        /// </summary>
        private void OnReasonChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text goes both to UserTypedReason and to the copied reason's Description.
            _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;
            if (_trackingRepresentationViewModel.SelectedBreakReason != null)
            {
                _trackingRepresentationViewModel.SelectedBreakReason.Description = ReasonTextBox.Text;
            }
            _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
            // Typing discards any loaded questions. CurrentBreakQuestions must already be non-null
            // here, which holds once a selection has set it.
            _trackingRepresentationViewModel.CurrentBreakQuestions.Clear();
        }

        private void OnResetBreakOptions(object sender, EventArgs e)
        {
            // Posted, so the reset runs on the UI thread whatever thread raised the event.
            Dispatcher.UIThread.Post(() =>
            {
                // With at least one reason, the first becomes the default; with none, selection
                // and search text are emptied.
                if (_trackingRepresentationViewModel.BreakReasonsCollection != null && _trackingRepresentationViewModel.BreakReasonsCollection.Count > 0)
                {
                    BreakReason.SelectedItem = _trackingRepresentationViewModel.BreakReasonsCollection?[0];
                    SearchTextBox.Text = _trackingRepresentationViewModel.BreakReasonsCollection[0].BreakReason;
                }
                else
                {
                    BreakReason.SelectedItem = null;
                    SearchTextBox.Text = null;
                }
                // Clearing this box raises OnReasonChanged, which also clears the questions and
                // validation message.
                ReasonTextBox.Text = null;

                SearchTextBox.IsVisible = true;
                BreakReason.IsVisible = false;

                _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
            });
        }

        /// <summary>
        /// Closing without a pick restores the name of the last chosen reason. This assumes
        /// SelectedBreakReason is already set.
        /// </summary>
        private void OnDropDownClosed(object sender, EventArgs e)
        {
            // No selected item means the drop-down closed without a pick, for example after typing
            // cleared the selection in TextBox_TextChanged. SelectedBreakReason must be non-null
            // for the name to be restored.
            if (BreakReason.SelectedItem == null || BreakReason.SelectedItem == "")
            {
                SearchTextBox.Text = _trackingRepresentationViewModel.SelectedBreakReason.BreakReason;
                SearchTextBox.IsVisible = false;
                SearchTextBox.IsVisible = true;
                BreakReason.IsVisible = false;
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // Forces the combo box template to be built before the handler is attached.
                comboBox.ApplyTemplate();
                var textBox = SearchTextBox;
                if (textBox is not null)
                {
                    // Tunnel routing lets this handler see the press before the text box handles
                    // it itself.
                    textBox.AddHandler(PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
                }
            }
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            BreakReason.ApplyTemplate();
            var textBox = SearchTextBox;
           
            if (textBox is not null)
            {
                textBox.AddHandler(PointerPressedEvent, textBox_PreviewMouseDown, RoutingStrategies.Tunnel);
                // Removing the handler before adding it keeps a single TextChanged subscription if
                // the template is applied more than once.
                textBox.TextChanged -= TextBox_TextChanged;
                textBox.TextChanged += TextBox_TextChanged;
                BreakReasonsTextBox = textBox;
            }
        }

        private void textBox_PreviewMouseDown(object? sender, PointerPressedEventArgs e)
        {
            // Clearing the text raises TextBox_TextChanged, which searches with an empty string.
            ComboBoxDropDown.ShowAndOpen(BreakReason);
            SearchTextBox.Text = "";
        }

        private void OnPreviousClicked(object sender, RoutedEventArgs e)
        {
            // Hides the break options, leaving the previous view of the tracking view model.
            _trackingRepresentationViewModel.AreBreakOptionsVisible = false;
        }

        private void OnMouseCapturedComboBox(object? sender, GotFocusEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // Break reasons are loaded on first focus only when the collection is empty.
                if (_trackingRepresentationViewModel.BreakReasonsCollection.Count == 0)
                {
                    _trackingRepresentationViewModel.LoadBreakReasons();
                }
            });
        }

        private void TextBox_GotFocus(object? sender, RoutedEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                ComboBoxDropDown.ShowAndOpen(BreakReason);
                // Posted, so the drop-down opens after the focus change has finished.
                SearchTextBox.Text = "";
            });
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.UIThread.Post(() =>
            {
                var textBox = sender as TextBox;
                // Typing drops the current selection, so OnDropDownClosed can tell that nothing
                // was picked.
                BreakReason.SelectedItem = null;
                if (textBox != null)
                {
                    _trackingRepresentationViewModel.ApplySearchForBreakOptions(textBox.Text);
                }
            });
        }

        private void OnBreakReasonSelectionCommand(object sender, TappedEventArgs e)
        {
            // Only a concrete TrackingRepresentationViewModel works here; any other DataContext
            // makes the tap do nothing.
            var vm = this.DataContext as TrackingRepresentationViewModel;
            if (vm is not null && vm.BreakReasonSelectionCommand.CanExecute(null))
            {
                vm.BreakReasonSelectionCommand.Execute(null);
            }
        }

        private void OnFinishCommand(object sender, TappedEventArgs e)
        {
            var vm = this.DataContext as TrackingRepresentationViewModel;
            if (vm is not null && vm.FinishCommand.CanExecute(null))
            {
                vm.FinishCommand.Execute(null);
            }
        }

        private void OnComboBoxOpened(object sender, EventArgs e)
        {
            // On other systems the popup keeps its default level.
            if (OperatingSystem.IsMacOS())
            {
                if (sender is ComboBox comboBox)
                {
                    // Background priority runs this after the drop-down has opened, so the Popup
                    // can be found; only the first Popup among the combo box's descendants is
                    // used.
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

        private void SetPopupWindowLevel(Popup popup)
        {
            if (OperatingSystem.IsMacOS())
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return;
                }

                try
                {
                    // A host that is not a PopupRoot, or has no platform handle, leaves the level
                    // unchanged.
                    var popupRoot = popup?.Host as PopupRoot;
                    if (popupRoot != null)
                    {
                        var handle = popupRoot.TryGetPlatformHandle();

                        if (handle != null)
                        {
                            IntPtr window = handle.Handle;
                            // Resolves the Objective-C selector by name and sends setLevel: with
                            // the value 1002 to the object behind the popup's native handle.
                            IntPtr selector = sel_registerName("setLevel:");
                            objc_msgSend(window, selector, 1002);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are written to the console, and the popup stays open at its default
                    // level.
                    Console.WriteLine($"Error setting popup level: {ex}");
                }
            }
        }

        /// <summary>
        /// Binds Objective-C runtime functions from the macOS system library. objc_msgSend is
        /// declared with an int argument to match the single setLevel: call above.
        /// </summary>
        [DllImport("/usr/lib/libobjc.dylib")]
        static extern IntPtr sel_registerName(string selector);

        [DllImport("/usr/lib/libobjc.dylib")]
        static extern void objc_msgSend(IntPtr receiver, IntPtr selector, int level);
    }
}
