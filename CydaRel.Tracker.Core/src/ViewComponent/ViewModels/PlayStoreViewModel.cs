using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The Google Play and App Store QR popups: closing one tells whoever shows the popups
    /// (ClosePlayStoreControlHandler) to hide them.
    /// </summary>
    public class PlayStoreViewModel : IPlayStoreViewModel
    {
        public event EventHandler ClosePlayStoreControlHandler;

        public void ClosePlayStoreOptionCommandHandler()
        {
            ClosePlayStoreControlHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
