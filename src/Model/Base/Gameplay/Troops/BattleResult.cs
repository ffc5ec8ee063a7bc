using System;
using System.Collections.Generic;
using Assets.Serialization;
using Assets.Model.Common.Debugging;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Troops;

namespace Assets.Model.Base.Gameplay.Troops
{
    using Troops = Assets.Model.Gameplay.Troops.Troops;

    /// <summary>
    /// Troops here is the alias for Assets.Model.Gameplay.Troops.Troops, not the enclosing
    /// namespace. Each field has a short JSON key, one or two letters, that must stay unique within
    /// the class and unchanged for previously serialized reports to keep reading.
    /// </summary>
    public class BattleResult
    {
        [Json("t")]
        public DateTime Time;
        [Json("s")]
        public long SectorUserId;
        [Json("h")]
        public MapObjectTypeId SectorTypeId;
        [Json("a")]
        public long AttackerUserId;
        [Json("d")]
        public long DefenderUserId;

        /// <summary>
        /// Nullable alliance fields stay null when no value was serialized.
        /// </summary>
        [Json("m")]
        public long? AttackerAllianceId;
        [Json("q")]
        public AllianceMemberRankId? AttackerUserAllianceRankId;

        [Json("z")]
        public long? DefenderAllianceId;
        
        [Json("o")]
        public TroopsOrderId AttackerTroopsOrder;
        [Json("w")]
        public bool AttackerWon;
        [Json("r")]
        public long RefUserId;

        [Json("i")]
        public Troops TroopsInitial;
        [Json("l")]
        public Troops TroopsLosses;
        [Json("e")]
        public long Experience;
        [Json("u")]
        public long NewExperience;

        [Json("v")]
        public long RatingPoints;
        /// <summary>
        /// Two-letter keys sit beside one-letter ones; "r" and "rr" are separate keys.
        /// </summary>
        [Json("ra")]
        public long RatingPointsAttacker;
        [Json("rd")]
        public long RatingPointsDefender;
        [Json("rr")]
        public long RatingPointsRobber;
        [Json("ro")]
        public long RatingPointsOccupant;
        [Json("rl")]
        public long RatingPointsRaids;
        [Json("rw")]
        public long RatingPointsAllianceWars;
        [Json("rc")]
        public long RatingPointsAllianceChallenges;
        [Json("pv")]
        public long PvPPoints;

        [Json("pr")]
        public long Percentage;

        [Json("f")]
        public Troops FriendlyTroopsInitial;
        [Json("y")]
        public Troops FriendlyTroopsLosses;
        [Json("n")]
        public Troops OpponentTroopsInitial;
        [Json("p")]
        public Troops OpponentTroopsLosses;

        /// <summary>
        /// Robbery, intelligence and raid results are separate objects; any may be null when absent
        /// from the data.
        /// </summary>
        [Json("b")]
        public RobberyResult RobberyResult;
        [Json("g")]
        public IntelligenceResult IntelligenceResult;
        [Json("c")]
        public RaidResult RaidResult;

        /// <summary>
        /// Nullable, so a report can lack this value entirely rather than carry zero.
        /// </summary>
        [Json("x")]
        public double? AntigenGained;
        
        /// <summary>
        /// Supporters and tournament statistics are lists that may be null when not serialized.
        /// </summary>
        [Json("j")]
        public List<BattleSupporter> Supporters;
        [Json("ts")]
        public List<TournamentStatistics> StatisticsByTournament;

        [Json("ci")]
        public AllianceCityBattleInfo AllianceCityInfo;
    }
    
    /// <summary>
    /// One supporting user's troops, losses and optional alliance rank; its keys are scoped to this
    /// class, so reusing "i", "t", "l" and "r" does not clash with BattleResult.
    /// </summary>
    public class BattleSupporter
    {
        [Json("i")]
        public long UserId;
        [Json("t")]
        public Troops TroopsInitial;
        [Json("l")]
        public Troops TroopsLosses;
        [Json("r")]
        public AllianceMemberRankId? AllianceRankId;
    }
}
