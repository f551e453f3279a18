/*
 * Backs an inactivity warning that tells the user what power action will happen and shows a
 * minutes:seconds countdown. Show fills in the action text, the message and the starting
 * countdown, then makes the warning visible. After that, callers push each new remaining time
 * through UpdateSecondsRemaining, and Hide turns the warning off. Every property has a private
 * setter that raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CydaRel.Tracker.Core.Common.Enums;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class InactivityWarningViewModel : IInactivityWarningViewModel, INotifyPropertyChanged
    {
        private bool _isWarningVisible;
        private string _actionDisplayText = string.Empty;
        private string _countdownDisplayText = string.Empty;
        private string _warningMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsWarningVisible
        {
            get => _isWarningVisible;
            private set
            {
                // Skipping equal values means repeated updates with the same text or flag send no
                // change notification to listeners.
                if (_isWarningVisible != value)
                {
                    _isWarningVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ActionDisplayText
        {
            get => _actionDisplayText;
            private set
            {
                if (_actionDisplayText != value)
                {
                    _actionDisplayText = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CountdownDisplayText
        {
            get => _countdownDisplayText;
            private set
            {
                if (_countdownDisplayText != value)
                {
                    _countdownDisplayText = value;
                    OnPropertyChanged();
                }
            }
        }

        public string WarningMessage
        {
            get => _warningMessage;
            private set
            {
                if (_warningMessage != value)
                {
                    _warningMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public void Show(InactivityPowerActionEnum action, int countdownSeconds, string customMessage = null)
        {
            // This must run before the message is built, because the default message reads
            // ActionDisplayText.
            ActionDisplayText = ToDisplayText(action);
            // A custom message is trimmed. A null, empty or whitespace-only one falls back to a
            // sentence built around the action text.
            WarningMessage = string.IsNullOrWhiteSpace(customMessage) ? "No activity was detected. CydaRel will " + ActionDisplayText + " when the timer ends." : customMessage.Trim();
            // The countdown text is already current when IsWarningVisible turns true and listeners
            // react to it.
            UpdateSecondsRemaining(countdownSeconds);
            IsWarningVisible = true;
        }

        public void UpdateSecondsRemaining(int secondsRemaining)
        {
            if (secondsRemaining < 0)
            {
                secondsRemaining = 0;
            }

            // Integer division gives minutes and the remainder gives seconds, so 125 becomes
            // "02:05". Values of 6000 or more show three minute digits, for example "100:00".
            CountdownDisplayText = $"{secondsRemaining / 60:00}:{secondsRemaining % 60:00}";
        }

        public void Hide()
        {
            // The texts are left as they are; the next Show call overwrites them all.
            IsWarningVisible = false;
        }

        private static string ToDisplayText(InactivityPowerActionEnum action)
        {
            switch (action)
            {
                case InactivityPowerActionEnum.Lock:
                    return "lock this computer";
                case InactivityPowerActionEnum.Sleep:
                    return "put this computer to sleep";
                case InactivityPowerActionEnum.ShutDown:
                    return "shut down this computer";
                case InactivityPowerActionEnum.SignOut:
                    return "sign you out of this computer";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling property's setter, so each setter
        /// raises the event with its own name.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
