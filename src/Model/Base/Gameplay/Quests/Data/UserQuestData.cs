/*
 * Per-user quest bookkeeping in three serializable groups: robbery timing and completion count;
 * construction timing and the troop prototype ids completed; and, for mutagen, robot, strategy
 * unit, turret and workers features, the last close time and a skip counter. Nullable fields may
 * be absent from the data.
 */
using System;
using System.Collections.Generic;
using LsG = System.Collections.Generic;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    public class UserQuestDataRobbery
    {
        [LsJson("r")]
        public DateTime FirstTodayRobberyTime;

        [LsJson("c")]
        public int RobberyQuestCompletedTimes;
    }

    public class UserQuestDataConstruction
    {
        [LsJson("t")]
        public DateTime? LastNullOpeningTime;

        [LsJson("c")]
        public LsG.List<int> TroopsCompletedPrototypeIds;
    }

    public class UserQuestDataFeatures
    {
        [LsJson("t")]
        public DateTime LastMutagenClosedTime;

        [LsJson("r")]
        public DateTime LastRobotClosedTime;

		[LsJson("u")]
		public DateTime LastStrategyUnitClosedTime;

        [LsJson("s")]
        public int RobotSkippedTimes;

        [LsJson("m")]
        public int MutagenSkippedTimes;

        [LsJson("z")]
        public int StrategyUnitSkippedTimes;

        [LsJson("n")]
        public bool StrategyUnitNewRound;

        [LsJson("c")]
        public LsG.List<int> ProcessedPrototypeIds;

        /// <summary>
        /// Nullable, so it can stay unset when no strategy unit prototype has been skipped.
        /// </summary>
        [LsJson("o")]
        public int? SkippedStrategyUnitPrototypeId;

        [LsJson("j")]
        public DateTime LastTurretClosedTime;

        [LsJson("e")]
        public int TurretSkippedTimes;

        [LsJson("k")]
        public DateTime LastWorkersClosedTime;

        [LsJson("g")]
        public int WorkersSkippedTimes;
    }
}
