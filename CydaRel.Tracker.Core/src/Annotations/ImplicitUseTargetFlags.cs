using System;

namespace CydaRel.Tracker.Core.Annotations;

/// <summary>
///     Specify what is considered to be used implicitly when marked
///     with <see cref="MeansImplicitUseAttribute" /> or <see cref="UsedImplicitlyAttribute" />.
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>
    /// Default equals Itself (1); WithMembers is 3, Itself plus Members.
    /// </summary>
    Default = Itself,
    /// <summary>
    /// The entity marked with the attribute is itself considered used.
    /// </summary>
    Itself = 1,

    /// <summary>
    ///     Members of entity marked with attribute are considered used.
    /// </summary>
    Members = 2,

    /// <summary>
    ///     Inherited entities are considered used.
    /// </summary>
    WithInheritors = 4,

    /// <summary>
    ///     Entity marked with attribute and all its members considered used.
    /// </summary>
    WithMembers = Itself | Members
}
