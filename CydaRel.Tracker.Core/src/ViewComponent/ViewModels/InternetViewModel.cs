using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// Whether the server can be reached; the main window shows its internet alert while it cannot.
    /// </summary>
    public class InternetViewModel : ViewModelBase, IInternetViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private bool _isInternetAvailable = true;

        public InternetViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public bool IsInternetAvailable
        {
            get => _isInternetAvailable;
            set
            {
                if (_isInternetAvailable && !value)
                {
                    _inMemoryDb.AddTrackerEvent("Internet Alert");
                }
                _isInternetAvailable = value;
                OnPropertyChanged(nameof(IsInternetAvailable));
            }
        }

        public void Dispose()
        {
        }
    }
}
