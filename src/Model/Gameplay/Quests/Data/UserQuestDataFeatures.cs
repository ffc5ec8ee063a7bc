/*
 * Keeps per-user state for feature offer quests. For each of mutagen, robot, strategy unit, turret
 * and workers it stores the last time one was closed and how many times it was skipped. It also
 * stores processed prototype ids and strategy-unit round data.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataFeatures
    {
        [Json("t")]
        public DateTime LastMutagenClosedTime;

        [Json("r")]
        public DateTime LastRobotClosedTime;

        [Json("u")]
        public DateTime LastStrategyUnitClosedTime;

        [Json("s")]
        public int RobotSkippedTimes;

        [Json("m")]
        public int MutagenSkippedTimes;

        [Json("z")]
        public int StrategyUnitSkippedTimes;

        [Json("n")]
        public bool StrategyUnitNewRound;

        [Json("c")]
        public List<int> ProcessedPrototypeIds;

        /// <summary>
        /// Nullable, so a null here can stand for no skipped strategy-unit prototype without using
        /// up any real id.
        /// </summary>
        [Json("o")]
        public int? SkippedStrategyUnitPrototypeId;

        [Json("j")]
        public DateTime LastTurretClosedTime;

        [Json("e")]
        public int TurretSkippedTimes;

        [Json("k")]
        public DateTime LastWorkersClosedTime;

        [Json("g")]
        public int WorkersSkippedTimes;
    }
}
