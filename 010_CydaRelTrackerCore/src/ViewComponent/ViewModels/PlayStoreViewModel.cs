using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The Google Play and App Store QR popups: closing one tells whoever shows the popups
    /// (ClosePlatStoreControlHandler) to hide them.
    /// </summary>
    public class PlayStoreViewModel : IPlayStoreViewModel
    {
        public event EventHandler ClosePlatStoreControlHandler;

        public void ClosePlayStoreOptionCommandHandler()
        {
            ClosePlatStoreControlHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
