/*
 * Permission bit flags that can be combined; All is the union of the three non-zero flags.
 */
using System;

namespace Assets.Dependencies.Social.Viber.Data
{
    [Flags]
    public enum ViberPermissions
    {
        None = 0,
        GetFriendsList = 1, 
        SendMessage = 2,
        GetProfile = 4,
        All = GetFriendsList | SendMessage | GetProfile
    }
}
