/*
 * Values are immutable and can only be created through the Success and Failed factories. ToString
 * turns a result into a short status line.
 */
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    // Outcome of an attempted power action.
    public class PowerActionResult
    {
        /// <summary>
        /// The constructor is private, so success always comes with the reason None and the code 0.
        /// </summary>
        private PowerActionResult(bool succeeded, InactivityPowerActionFailureEnum reason, int nativeErrorCode)
        {
            Succeeded = succeeded;
            FailureReason = reason;
            NativeErrorCode = nativeErrorCode;
        }

        public bool Succeeded { get; }

        public InactivityPowerActionFailureEnum FailureReason { get; }

        public int NativeErrorCode { get; }

        public static PowerActionResult Success()
        {
            return new PowerActionResult(true, InactivityPowerActionFailureEnum.None, 0);
        }

        /// <summary>
        /// nativeErrorCode defaults to 0, so a code of 0 can mean that no native code was given.
        /// </summary>
        public static PowerActionResult Failed(InactivityPowerActionFailureEnum reason, int nativeErrorCode = 0)
        {
            return new PowerActionResult(false, reason, nativeErrorCode);
        }

        public override string ToString()
        {
            if (Succeeded)
            {
                return "Succeeded";
            }

            // For example, Failed(reason, 5) renders as "Failed: <reason name> (native error 5)".
            return $"Failed: {FailureReason} (native error {NativeErrorCode})";
        }
    }
}
