/*
 * Serialized daily quest completion holding only a duration in minutes.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Completions
{
    public class QuestCompletionDaily
    {
        [Json("d")]
        public double DurationMinutes;
    }
}
