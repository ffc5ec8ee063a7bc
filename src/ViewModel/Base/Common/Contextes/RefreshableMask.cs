/*
 * Bit flags for refresh causes: bits 0 to 27 are custom events, which CustomEvents masks as a
 * whole, and bits 28 to 31 are system reasons.
 */
#region using

using System;

#endregion

namespace Assets.ViewModel.Base.Common.Contextes {
  [Flags]
  public enum RefreshableMask: int {
    EventA = 1,
    EventB = 2,
    EventC = 4,
    EventD = 8,
    EventE = 16,
    EventF = 32,
    EventG = 64,
    EventH = 128,
    CustomEvents = (1 << 28) - 1,
    EventOnNormalized = 1 << 28,
    EventDefault = 1 << 29,
    MarkAsDirty = 1 << 30,
    /// <summary>
    /// 1 &lt;&lt; 31 sets the sign bit, so FirstRefresh is int.MinValue and any mask containing it
    /// reads as negative.
    /// </summary>
    FirstRefresh = 1 << 31
  }
}
