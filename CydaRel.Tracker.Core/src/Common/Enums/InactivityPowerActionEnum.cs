/*
 * Enums for an inactivity power action, whether it is about to be performed or was not performed,
 * and why it failed.
 */
namespace CydaRel.Tracker.Core.Common.Enums;

public enum InactivityPowerActionEnum
{
    None,
    Lock,
    Sleep,
    ShutDown,
    SignOut
}

public enum InactivityPowerActionOutcomeEnum
{
    AboutToPerform,
    NotPerformed
}

public enum InactivityPowerActionFailureEnum
{
    None,
    SleepNotSupportedOnThisDevice,
    RefusedByWindows,
    PermissionDenied,
    BlockedByPolicy,
    BlockedByOpenApplication,
    NotTheOnlyActiveSession,
    Unknown = 99
}
