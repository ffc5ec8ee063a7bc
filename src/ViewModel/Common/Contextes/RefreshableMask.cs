/*
 * Bit flags for refresh triggers; members combine with bitwise OR.
 */
using System;

namespace Assets.ViewModel.Common.Contextes
{
    [Flags]
    public enum RefreshableMask
    {
        None = 0,
        EventA = 1 << 0,
        EventB = 1 << 1,
        EventC = 1 << 2,
        EventD = 1 << 3,
        EventE = 1 << 4,
        EventF = 1 << 5,
        EventG = 1 << 6,
        EventH = 1 << 7,

        CustomEvents = (1 << 28) - 1, // all events
        EventOnNormalized = 1 << 28,
        EventDefault = 1 << 29,

        MarkAsDirty = 1 << 30,
        /// <summary>
        /// 1 &lt;&lt; 31 overflows int, hence unchecked; FirstRefresh is the sign bit, so this mask
        /// is negative.
        /// </summary>
        FirstRefresh = unchecked(1 << 31)
    }
}
