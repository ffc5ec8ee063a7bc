/*
 * Static alliance configuration read from JSON: creation and renaming prices, membership and
 * request limits, mobilizer settings, message and tower update limits, achievement types,
 * permissions by rank, and mission step tables. The class holds data only, apart from one lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticAllianceData
    {
        [JsonAttribute("p")] public long AllianceCreationGoldMoneyPrice;
        [JsonAttribute("a")] public long AllianceCreationAdvancedLogoPrice;
        [JsonAttribute("c")] public int DefaultAllianceSize;
        [JsonAttribute("m")] public int MaximumUserPendingRequestsNumber;
        [JsonAttribute("i")] public int MaximumInvitationsNumber;
        [JsonAttribute("q")] public int MaximumRequestsNumber;
        [JsonAttribute("g")] public int GlobalStatusesLimit;
        [JsonAttribute("l")] public int MinimumMemberLevel;
        [JsonAttribute("x")] public int MinimumOwnerLevel;
        [JsonAttribute("y")] public int DiplomacyInfoItemsLimit;
        [JsonAttribute("mc")] public int MobilizersNeededForUpgrade;
        [JsonAttribute("mm")] public int MaxMemebersAddedByMobilizers;
        [JsonAttribute("ml")] public int FirstMobilzerUserLevel;
        [JsonAttribute("mlp")] public int MobilizerLevelPeriod;
        [JsonAttribute("mco")] public int MobilizerCount;
        [JsonAttribute("ll")] public int LeaderMessagesDailyLimit;
        [JsonAttribute("dl")] public int DeputyMessagesDailyLimit;
        [JsonAttribute("e")] public AllianceExtension[] AllianceExtensions;
        [JsonAttribute("t")] public AllianceAchievementType[] AchievementTypes;
        [JsonAttribute("da")] public int[] DisabledAchievementTypes;
        [JsonAttribute("ub")] public int MaximumTowerUpdatesBelow50Level;
        [JsonAttribute("ua")] public int MaximumTowerUpdatesAbove50Level;
        [JsonAttribute("d")] public int TrialPeriodHours;
        [JsonAttribute("r")] public Resources RenamingPrice;
        [JsonAttribute("rp")] public Dictionary<int, int> PermissionByRank;
        [JsonAttribute("sbt")] public Dictionary<int, List<double>> MissionStepsByStatsType;
        [JsonAttribute("bbs")] public List<int> MissionItemIdByStep;
        [JsonAttribute("tmr")] public AllianceMemberRankId TowerMinRankVisibility;

        /// <summary>
        /// Returns null for an unknown type id and throws if two achievement types share it.
        /// Missing AchievementTypes makes SingleOrDefault throw.
        /// </summary>
        public AllianceAchievementType GetAchievementType(AllianceAchievementTypeId typeId)
        {
            return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
        }
    }
}
