/*
 * Names the mouse buttons a tracker event can report, each as a separate bit, with None as zero.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.ApplicationEventArgs
{
    public enum TrackerMouseButtons
    {
        None = 0,
        Left = 0x100000,
        Right = 0x200000,
        Middle = 0x400000,
        XButton1 = 0x800000,
        XButton2 = 0x1000000,
    }
}
