/*
 * Contract that builds a fraud detection string from two integer inputs.
 */
namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface ISystemHelper
{
    string GenerateFraudDetectionString(int key,int keyDetails);
}
