/*
 * Members carry no explicit numbers, so PvP is 0 and each following one is one more; inserting or
 * reordering members changes the values of those after them.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    /// <summary>
    /// What a tournament counts.
    /// </summary>
    public enum TournamentStatsType
    {
        PvP,
        PvE,
        ResourcesRobbed,
        TroopsTrained,
        BuildingsFinished,
        TechnologiesFinished,
        ExperienceGained,
        TowerTroopsKilled,
        DynamicMinePvP,
        DynamicMineResourcesCollected,
        DragonMonsterKilled,
        DragonAbilityFinished
    }
}
