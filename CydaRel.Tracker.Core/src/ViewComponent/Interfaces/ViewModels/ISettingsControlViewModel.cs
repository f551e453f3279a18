/*
 * Contract for a settings view model holding five read-write section visibility flags, with
 * methods to open the settings screen, set every flag back to false and reset view styles, plus
 * one event for subscribers.
 */
using System;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
public interface ISettingsControlViewModel
{
    #region Read Write Declerations

    bool IsScreenshotsSettingsVisible { get; set; }

    bool IsWorkingHoursSettingsVisible { get; set; }

    bool IsActivityBarSettingsVisible { get; set; }

    bool IsRemindersControlVisible { get; set; }

    bool IsAutoTrackingControlVisible { get; set; }

    #endregion

    #region Method Declarations

    void OpenSettingsScreen();

    /// <summary>
    /// Sets the visibility flags back to false, for example before one section is made visible
    /// again.
    /// </summary>
    void ResetAllVisibilitiesToFalse();

    void ResetViewStyles();

    #endregion

    #region Event Declarations

    event EventHandler SettingsViewEventHandler;

    #endregion
}
