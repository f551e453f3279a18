namespace CydaRel.Tracker.Core.Annotations;

/// <summary>
///     Specify what is considered to be injected language.
/// </summary>
public enum InjectedLanguage
{
    /// <summary>
    ///     Specify that marked parameter is representing css code.
    /// </summary>
    CSS = 0,

    /// <summary>
    ///     Specify that marked parameter is representing html code.
    /// </summary>
    HTML = 1,

    /// <summary>
    ///     Specify that marked parameter is representing javascript code.
    /// </summary>
    JAVASCRIPT = 2,

    /// <summary>
    ///     Specify that marked parameter is representing json code.
    /// </summary>
    JSON = 3,

    /// <summary>
    ///     Specify that marked parameter is representing xml code.
    /// </summary>
    XML = 4
}
