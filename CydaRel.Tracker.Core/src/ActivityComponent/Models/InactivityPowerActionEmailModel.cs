/*
 * Holds the details of one inactivity-triggered power action as settable properties: the
 * identifiers, the rule's settings, the observed timing, whether a warning was shown, and the
 * outcome. ToString renders most of these as a single-line text summary, but it leaves out
 * Outcome, FailureReason and FailureNativeCode.
 */
using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    public class InactivityPowerActionEmailModel
    {
        public Guid OccurrenceId { get; set; }
        public Guid CompanyId { get; set; }
        public Guid UserId { get; set; }
        public string DeviceId { get; set; }
        public Guid RuleId { get; set; }
        public int Action { get; set; }
        /// <summary>
        /// This value is in minutes, while ObservedInactivitySeconds and CountdownSeconds are in
        /// seconds.
        /// </summary>
        public int ConfiguredMinutes { get; set; }
        public int ObservedInactivitySeconds { get; set; }
        public int CountdownSeconds { get; set; }
        public bool WarningShown { get; set; }
        public string NoWarningReason { get; set; }
        public DateTime TriggeredOnUtc { get; set; }
        public bool IsSilentAgent { get; set; }
        public int Outcome { get; set; }
        public int FailureReason { get; set; }
        public int FailureNativeCode { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// These three values are kept as already-formatted text and are printed as they are.
        /// </summary>
        public string TimeSheetDate { get; set; }
        public string TrackerDetectedTime { get; set; }
        public string InactiveDuration { get; set; }

        public override string ToString()
        {
            // The "O" round-trip format writes TriggeredOnUtc with fractional seconds and a marker
            // for its Kind. A null string property appears as empty text in the interpolation.
            return $"OccurrenceId: {OccurrenceId}, RuleId: {RuleId}, Action: {Action}, " +
                   $"ConfiguredMinutes: {ConfiguredMinutes}, ObservedInactivitySeconds: {ObservedInactivitySeconds}, " +
                   $"InactiveDuration: {InactiveDuration}, " +
                   $"CountdownSeconds: {CountdownSeconds}, WarningShown: {WarningShown}, NoWarningReason: {NoWarningReason}, " +
                   $"TriggeredOnUtc: {TriggeredOnUtc:O}, TimeSheetDate: {TimeSheetDate}, TrackerDetectedTime: {TrackerDetectedTime}, " +
                   $"IsSilentAgent: {IsSilentAgent}, UserId: {UserId}, CompanyId: {CompanyId}, DeviceId: {DeviceId}, DeviceName: {DeviceName}";
        }
    }
}
