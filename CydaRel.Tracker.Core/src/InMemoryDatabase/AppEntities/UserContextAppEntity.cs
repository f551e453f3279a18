using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class UserContextAppEntity : INotifyPropertyChanged
    {
        private Guid? _userId;
        private string _userName;
        private string _firstName;
        private string _siteUrl;
        private int _userPreferredTracking;
        private Guid? _companyId;
        private string _bearerToken;

        public Guid? CompanyId
        {
            get => _companyId;
            set
            {
                _companyId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The token the server handed out at sign-in; ApiWrapper sends it with every call.
        /// </summary>
        public string BearerToken
        {
            get => _bearerToken;
            set
            {
                _bearerToken = value;
                OnPropertyChanged();
            }
        }

        public Guid? UserId
        {
            get => _userId;
            set
            {
                _userId = value;
                OnPropertyChanged();
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                OnPropertyChanged();
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged();
            }
        }

        public string WelcomeUser => $"Welcome, {FirstName ?? UserName}";

        public string SiteUrl
        {
            get => _siteUrl;
            set
            {
                _siteUrl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 means the user may not pause or be reminded (read-only tracking).
        /// </summary>
        public int UserPreferredTracking
        {
            get => _userPreferredTracking;
            set
            {
                _userPreferredTracking = value;
                OnPropertyChanged();
            }
        }

        private string _backendBasePath;
        private bool _isDirty;
        private bool? _isAutoStartTracker;
        private int _breakReminderSelectedIndex;

        /// <summary>
        /// The base address of the user's site backend, as the server gave it.
        /// </summary>
        public string BackendBasePath
        {
            get => _backendBasePath;
            set
            {
                _backendBasePath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the context holds changes not yet saved.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether tracking starts by itself after sign-in; null when never set.
        /// </summary>
        public bool? IsAutoStartTracker
        {
            get => _isAutoStartTracker;
            set
            {
                _isAutoStartTracker = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The option picked under "Remind me to resume break after" (15, 30, 45, 60 minutes, never).
        /// </summary>
        public int BreakReminderSelectedIndex
        {
            get => _breakReminderSelectedIndex;
            set
            {
                _breakReminderSelectedIndex = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
