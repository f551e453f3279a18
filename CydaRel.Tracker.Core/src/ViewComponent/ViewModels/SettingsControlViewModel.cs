/*
 * Tracks which settings panel is shown, keeping at most one panel visible at a time. Every
 * visibility setter first clears all five flags through ResetAllVisibilitiesToFalse and then
 * stores its own value. The constructor and OpenSettingsScreen both start on the screenshots
 * panel. ResetViewStyles raises SettingsViewEventHandler so that subscribers can restyle the view.
 */
using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class SettingsControlViewModel : ViewModelBase, ISettingsControlViewModel
    {
        /// <summary>
        /// The backing fields change only through the setters and the reset method, so at most one
        /// of them is ever true.
        /// </summary>
        private bool _isScreenshotsSettingsVisible;
        private bool _isWorkingHoursSettingsVisible;
        private bool _isActivityBarSettingsVisible;
        private bool _isRemindersControlVisible;
        private bool _isAutoTrackingControlVisible;

        public SettingsControlViewModel()
        {
            // Assigns through the setter rather than the field, so the reset and the change
            // notifications run from the start.
            IsScreenshotsSettingsVisible = true;
        }

        public event EventHandler SettingsViewEventHandler;

        public bool IsScreenshotsSettingsVisible
        {
            get => _isScreenshotsSettingsVisible;
            set
            {
                // Reset must run before the assignment, or it would clear the value just set. The
                // reset raises PropertyChanged for each flag it clears. Setting false leaves every
                // panel hidden.
                ResetAllVisibilitiesToFalse();
                _isScreenshotsSettingsVisible = value;
                OnPropertyChanged(nameof(IsScreenshotsSettingsVisible));
            }
        }

        /// <summary>
        /// For example, setting this to true while the screenshots panel is shown clears that flag
        /// and raises six notifications: five from the reset and one for this property.
        /// </summary>
        public bool IsWorkingHoursSettingsVisible
        {
            get => _isWorkingHoursSettingsVisible;
            set
            {
                ResetAllVisibilitiesToFalse();
                _isWorkingHoursSettingsVisible = value;
                OnPropertyChanged(nameof(IsWorkingHoursSettingsVisible));
            }
        }

        public bool IsActivityBarSettingsVisible
        {
            get => _isActivityBarSettingsVisible;
            set
            {
                ResetAllVisibilitiesToFalse();
                _isActivityBarSettingsVisible = value;
                OnPropertyChanged(nameof(IsActivityBarSettingsVisible));
            }
        }

        public bool IsRemindersControlVisible
        {
            get => _isRemindersControlVisible;
            set
            {
                ResetAllVisibilitiesToFalse();
                _isRemindersControlVisible = value;
                OnPropertyChanged(nameof(IsRemindersControlVisible));
            }
        }

        public bool IsAutoTrackingControlVisible
        {
            get => _isAutoTrackingControlVisible;
            set
            {
                ResetAllVisibilitiesToFalse();
                _isAutoTrackingControlVisible = value;
                OnPropertyChanged(nameof(IsAutoTrackingControlVisible));
            }
        }

        /// <summary>
        /// Always returns to the screenshots panel, whichever panel was shown last.
        /// </summary>
        public void OpenSettingsScreen()
        {
            IsScreenshotsSettingsVisible = true;
        }

        /// <summary>
        /// Clears the backing fields and raises PropertyChanged for each, so bound views are
        /// told about these changes.
        /// </summary>
        public void ResetAllVisibilitiesToFalse()
        {
            // Every field is cleared before any notification is raised, so a handler that reads
            // the properties sees all five as false.
            _isScreenshotsSettingsVisible = false;
            _isWorkingHoursSettingsVisible = false;
            _isActivityBarSettingsVisible = false;
            _isRemindersControlVisible = false;
            _isAutoTrackingControlVisible = false;
            OnPropertyChanged(nameof(IsScreenshotsSettingsVisible));
            OnPropertyChanged(nameof(IsWorkingHoursSettingsVisible));
            OnPropertyChanged(nameof(IsActivityBarSettingsVisible));
            OnPropertyChanged(nameof(IsRemindersControlVisible));
            OnPropertyChanged(nameof(IsAutoTrackingControlVisible));
        }

        public void ResetViewStyles()
        {
            // Subscribers are invoked inside Utilities.TryCatch under the label "Reset View
            // styles". With no subscriber, nothing is raised.
            Utilities.TryCatch("Reset View styles", () =>
            {
                SettingsViewEventHandler?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
