/*
 * Dialog outcomes as single-bit flags that can be combined; None is 0x01, so the value 0 matches
 * no member.
 */
using System;

namespace Assets.ViewModel.Popups
{
    [Flags]
    public enum DialogResult
    {
        None = 0x01,
        Ok = 0x02,
        Cancel = 0x04,
        Yes = 0x08,
        No = 0x10,
        Retry = 0x20,
        Relogin = 0x40,
        Abort = 0x80,
        Logoff = 0x100,
        Support = 0x200,
        Revalidate = 0x400
    }
}
