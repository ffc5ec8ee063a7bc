/*
 * Serialized global mission progress: the user's own bonus, league and mission state, and the
 * total bonus required versus gathered so far. ClonePrototype returns a shallow memberwise copy.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Completions
{
    public class QuestCompletionGlobalMission
    {
        [Json("b")]
        public long BonusUserCurrent;

        [Json("l")]
        public int UserLeague;

        [Json("s")]
        public GlobalMissionStateId State;

        [Json("n")]
        public long BonusTotalRequired;

        [Json("c")]
        public long BonusTotalCurrent;

        public QuestCompletionGlobalMission ClonePrototype()
        {
            return (QuestCompletionGlobalMission) MemberwiseClone();
        }
    }
}
