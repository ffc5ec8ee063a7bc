using Assets.Serialization;

using Assets.Model.Gameplay.Raids.Data;
namespace Assets.Model.Gameplay.Quests.Completions
{
    /// <summary>
    /// Goal of raiding a location of a given level. The story and step are optional.
    /// </summary>
    public class QuestCompletionRaidLocation
    {
        [Json("y")]
        public int? StoryId;

        [Json("p")]
        public int? StepId;

        [Json("l")]
        public int RaidLocationLevel;

        [Json("c")]
        public int? InitialLocationsCount;

        [Json("s")]
        public int LocationsLeft;

		[Json("n")]
		public int? LocationLevel;

		/// <summary>
		/// The later copy's name for RaidLocationLevel (key l).
		/// </summary>
		public int MaxDemandedWonLocationLevel
		{
			get { return RaidLocationLevel; }
			set { RaidLocationLevel = value; }
		}
    }
}
