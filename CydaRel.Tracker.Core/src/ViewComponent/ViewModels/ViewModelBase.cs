/*
 * Base for view models that raises INotifyPropertyChanged through OnPropertyChanged and supplies
 * shared IsBusy and NoDataMessage properties plus a command that opens a fixed web address.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CydaRel.Tracker.Core.ViewComponent.Common;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region Private Fields

        private bool _isBusy;
        private string _noDataMessage;

        #endregion Private Fields

        #region Constructors
        /// <summary>
        /// UseShellExecute true hands the address to the operating system shell, which opens it
        /// with the default handler instead of treating it as an executable.
        /// </summary>
        protected ViewModelBase()
        {
            GoToCydaRelCommand = new RelayCommand(() =>
           {
               Process.Start(new ProcessStartInfo { FileName = "https://vendor.example/", UseShellExecute = true });
           });

        }

        #endregion Constructors

        #region Commands

        public RelayCommand GoToCydaRelCommand { get; set; }

        #endregion

        #region Public Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string NoDataMessage
        {
            get => _noDataMessage;
            set
            {
                _noDataMessage = value;
                OnPropertyChanged(nameof(NoDataMessage));
            }
        }

        #endregion Public Properties

        #region Property Change Methods

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is passed; setters here
        /// pass nameof explicitly and raise the event even when the value is unchanged.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Property Change Methods

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
