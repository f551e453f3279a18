namespace CydaRel.Tracker.Core.Common.Enums;

//see : https://msdn.microsoft.com/en-us/library/windows/desktop/ee391903%28v=vs.85%29.aspx
public enum ConnectedStandbyPowerEventEnum
{
    //Indicates that the display is turned off even if there is user activity (such as mouse movement). This value is recorded by the operating system to indicate that one or more system components requested the display stay turned on.
    //Note that this enum value applies only to Windows Connected Standby systems.
    StatusChanged,

    //Indicates that the system has resumed operation after being in the APM suspended state. The system could have resumed either because of user activity or because a Resume timer expired.
    APMResume,

    //Indicates that the system is entering a suspended (sleep) state to save power. This value is recorded by the system following a period of user inactivity or at the request of an application.
    APMSuspend,

    //Indicates that a power setting change event occurred. This value is recorded by the system when a change to a power setting previously registered. For more information on power settings, see Registering for Power Settings Notifications.
    PowerSettingChange
}
