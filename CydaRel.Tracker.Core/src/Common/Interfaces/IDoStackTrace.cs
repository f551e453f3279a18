/*
 * Contract that is given the UI thread and dumps that thread's stack trace.
 */
using System.Threading;

namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface IDoStackTrace
{
    void UiThread(Thread uiThread);

    void DumpUiThreadStackTrace();
}
