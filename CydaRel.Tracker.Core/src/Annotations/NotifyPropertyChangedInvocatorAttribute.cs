using System;

namespace CydaRel.Tracker.Core.Annotations;

/// <summary>
///     Marks the method that raises PropertyChanged for the property named by its argument.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
{
}
