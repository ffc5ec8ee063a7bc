using Assets.Serialization;

namespace Assets.Model.Common.Settings
{
    /// <summary>
    /// Combat and resource rules received as JSON; the one-letter keys must match the server
    /// payload.
    /// </summary>
    public class UnitSettings
    {
        [Json("e")]
        public bool BunkerEnabled;

        [Json("i")]
        public bool MinesEnabled;

        [Json("b")]
        public bool BunkerLimitsRobbery;

        [Json("d")]
        public bool DailyIncomingLimitEnabled;

        /// <summary>
        /// Daily caps on incoming resources, used with DailyIncomingLimitEnabled.
        /// </summary>
        [Json("m")]
        public long DailyIncomingMoneyLimit;

        [Json("u")]
        public long DailyIncomingUraniumLimit;

        [Json("t")]
        public long DailyIncomingTitaniteLimit;

        [Json("p")]
        public int DailyIncomingDrawingsLimit;

        [Json("a")]
        public int MaximumAttackConsumption;

        [Json("g")]
        public int MaximumCooperativeAttackConsumption;

        [Json("c")]
        public CooperativeAttack CooperativeAttack;

        [Json("n")]
        public bool NoviceProtectionEnabled;

        [Json("l")]
        public bool EnableLevelLimitationsForMines;

        /// <summary>
        /// Attack consumption caps given as a list of levels.
        /// </summary>
        [Json("w")]
        public long[] MaximumTowerLevelsAttackConsumption;

        [Json("s")]
        public long MaximumMissileStrikeCapacity;

        [Json("q")]
        public bool GemsEnabled;

        [Json("f")]
        public int InitialGemCount;

        [Json("h")]
        public bool LowLevelGemsExtractEnabled;

        // The keys of the next three are this build's choice (no copy holds them).
        /// <summary>
        /// Gems up to this level can be extracted cheaply.
        /// </summary>
        [Json("r")]
        public int LowGemsExtractLevel;

        /// <summary>
        /// How long after departure a moving unit can still be called back.
        /// </summary>
        [Json("k")]
        public int CancelationPeriodSec;

        public System.TimeSpan CancelationPeriod
        {
            get { return System.TimeSpan.FromSeconds(CancelationPeriodSec); }
        }

        /// <summary>
        /// A trading unit can be called back only with an item.
        /// </summary>
        [Json("o")]
        public bool TradingCancelationForItemOnly;
    }

    /// <summary>
    /// Cooperative attack rules nested under key "c" of UnitSettings.
    /// </summary>
    public class CooperativeAttack
    {
        [Json("e")]
        public bool Enabled;

        [Json("s")]
        public int MaximumSupportUsersNumber;

        [Json("d")]
        public bool DisableSectorAttacks;
    }
}
