/*
 * Combinable Android input button flags: Ok, Cancel and Copy, one bit each.
 */
using System;

namespace Assets.Views.Common
{
    [Flags]
    public enum AndroidInputButton
    {
        Ok = 0x01,
        Cancel = 0x02,
        Copy = 0x04
    }
}
