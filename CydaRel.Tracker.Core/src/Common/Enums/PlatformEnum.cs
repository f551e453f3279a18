/*
 * Target platforms with implicit values; Windows is zero and so is the default.
 */
namespace CydaRel.Tracker.Core.Common.Enums;

public enum PlatformEnum
{
    Windows,
    Mac,
    Linux,
    Electron
}
