using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// Whether the server can be reached; the main window shows its internet alert while it cannot.
    /// </summary>
    public class InternetViewModel : ViewModelBase, IInternetViewModel
    {
        private bool _isInternetAvailable = true;

        public bool IsInternetAvailable
        {
            get => _isInternetAvailable;
            set
            {
                _isInternetAvailable = value;
                OnPropertyChanged(nameof(IsInternetAvailable));
            }
        }

        public void Dispose()
        {
        }
    }
}
