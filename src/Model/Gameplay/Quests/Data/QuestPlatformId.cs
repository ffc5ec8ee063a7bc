using System;

namespace Assets.Model.Gameplay.Quests.Data
{
    /// <summary>
    /// Platforms a quest can be hidden on; a quest's HideOnClient holds a set of them.
    /// </summary>
    [Flags]
    public enum QuestPlatformId
    {
        Ios = 1,
        Android = 2,
    }
}
