/*
 * Holds global mission completion progress: the user's bonus and league, the mission state, and
 * total bonus required and reached.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionGlobalMission
	{
		[LsJson("b")]
		public long BonusUserCurrent;

		[LsJson("l")]
		public int UserLeague;

		[LsJson("s")]
		public GlobalMissionStateId State;

		[LsJson("n")]
		public long BonusTotalRequired;

		[LsJson("c")]
		public long BonusTotalCurrent;

		public QuestCompletionGlobalMission ClonePrototype()
		{
			// Shallow copy; every field here is a value type, so the clone shares nothing with the
			// source.
			return (QuestCompletionGlobalMission) MemberwiseClone();
		}
	}
}
