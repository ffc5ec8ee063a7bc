using System;

namespace Assets.Model.Gameplay.Alliances.Data
{
    /// <summary>
    /// These are bit flags combined with OR. All is 15, so new flags need the next power of two and
    /// must be added to All.
    /// </summary>
    [Flags]
    public enum AlliancePermissionType
    {
        None = 0,
        Diplomatic = 1,
        Statistics = 2,
        Antigen = 4,
        AllianceBoard = 8,
        All = Diplomatic | Statistics | Antigen | AllianceBoard,
        ChatModerator,
        AllianceCity
    }
}
