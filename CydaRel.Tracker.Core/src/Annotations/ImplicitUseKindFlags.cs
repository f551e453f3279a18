using System;

namespace CydaRel.Tracker.Core.Annotations;

/// <summary>
///     Specify what is considered to be used implicitly when marked
///     with <see cref="MeansImplicitUseAttribute" />.
/// </summary>
[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// Default is 7, the union of values 1, 2 and 4; InstantiatedNoFixedConstructorSignature (8) is
    /// not part of it.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>
    ///     Only entity marked with attribute considered used.
    /// </summary>
    Access = 1,

    /// <summary>
    ///     Indicates implicit assignment to a member.
    /// </summary>
    Assign = 2,

    /// <summary>
    ///     Indicates implicit instantiation of a type with fixed constructor signature.
    ///     That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,

    /// <summary>
    ///     Indicates implicit instantiation of a type.
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8
}
