/*
 * Serializable tracker states with implicit values; Working is zero and so is the default.
 */
using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models;

[Serializable]
public enum TrackerStatusEnum
{
    Working = 0,
    Idle,
    Break,
    Offline
}
