using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Ett;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// Counts down to full idle on the half-idle prompt. A click on the window proves the user is
    /// working: the user counts as active from that moment and the countdown stops.
    /// </summary>
    public class HalfIdleTimeViewModel : ViewModelBase, IHalfIdleTimeViewModel
    {
        private readonly IStatusCounterProvider _statusCounterProvider;
        private readonly ILoggingManager _loggingManager;
        private int _fullIdleTimeCountDown;

        public HalfIdleTimeViewModel(IInMemoryDb inMemoryDb, IStatusCounterProvider statusCounterProvider, ILoggingManager loggingManager)
        {
            InMemoryDb = inMemoryDb;
            _statusCounterProvider = statusCounterProvider;
            _loggingManager = loggingManager;
            // The idle detection gives the seconds left before full idle with the idle span it builds.
            InMemoryDb.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(IInMemoryDb.IdleConstructionIdleLogEntity))
                {
                    FullIdleTimeCountDown = InMemoryDb.IdleConstructionIdleLogEntity?.SecondsToFullIdle ?? 0;
                }
            };
        }

        public IInMemoryDb InMemoryDb { get; }

        public int FullIdleTimeCountDown
        {
            get => _fullIdleTimeCountDown;
            set
            {
                _fullIdleTimeCountDown = value;
                OnPropertyChanged(nameof(FullIdleTimeCountDown));
            }
        }

        public void HandleWindowClickedToProveAsWorking()
        {
            _loggingManager.Info($"User proved as working with {FullIdleTimeCountDown} seconds left before full idle");
            _statusCounterProvider.UserLastActiveOn = DateTime.UtcNow;
            FullIdleTimeCountDown = 0;
        }
    }
}
