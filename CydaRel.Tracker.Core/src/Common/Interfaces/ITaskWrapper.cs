/*
 * Contract that runs work on a new thread, either synchronous or asynchronous, or on the UI
 * thread, and tags each call with a description string.
 */
using System;
using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.Common.Interfaces;

public interface ITaskWrapper
{
    void ExecuteAsyncFunctionInNewThread(string description, Func<Task> action);
    void ExecuteFunctionInNewThread(string description, Action action);
    void ExecuteFunctionInUiThread(string description, Action action);
    Task<T> ExecuteFunctionInUiThreadFunc<T>(string description, Func<T> func);
}
