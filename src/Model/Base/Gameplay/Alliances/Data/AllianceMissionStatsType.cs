/*
 * Members take default numbers from 0 in order, TroopsTrained 0 through DailyQuests 9, so
 * inserting or reordering shifts later values.
 */
namespace Assets.Model.Base.Gameplay.Alliances.Data
{
    /// <summary>
    /// What an alliance mission counts.
    /// </summary>
    public enum AllianceMissionStatsType
    {
        TroopsTrained,
        TroopsKilled,
        ResourcesRobbed,
        EmittersCaptured,
        RaidLocationsCompleted,
        DailyQuestsCompleted,
        TroopsTraining,
        ResourceRobber,
        Raids,
        DailyQuests
    }
}
