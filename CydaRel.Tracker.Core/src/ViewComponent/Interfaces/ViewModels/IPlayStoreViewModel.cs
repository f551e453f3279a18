/*
 * Contract whose close handler method sits beside an event that subscribers use to hear that the
 * control is closing.
 */
using System;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

public interface IPlayStoreViewModel
{
    #region Event Declarations

    event EventHandler ClosePlayStoreControlHandler;

    void ClosePlayStoreOptionCommandHandler();

    #endregion
}
