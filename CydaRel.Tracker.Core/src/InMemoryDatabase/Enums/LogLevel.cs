namespace CydaRel.Tracker.Core.InMemoryDatabase.Enums
{
    /// <summary>
    /// Log level the server configuration sets for the tracker's logs.
    /// </summary>
    public enum LogLevel
    {
        ALL = 0,
        DEBUG = 1,
        INFO = 2,
        WARN = 3,
        ERROR = 4
    }
}
