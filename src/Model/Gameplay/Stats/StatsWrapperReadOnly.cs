/*
 * Gives read access to a user's statistics and common data and derives values from them for
 * quests, achievements, gifts and alliance bonuses. The constructor keeps the user's two data
 * objects, and every property and method reads through them, so writes made by the subclass show
 * up here at once. GetValue is the central lookup that turns a StatsTypeId into a number.
 * ProcessSocialAchievements runs that lookup over the static quest definitions and reports
 * percentages to Google Play and Game Center. The gift helpers apply the daily accept limit, the
 * bonus window and the halving of expired gifts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Stats
{
    public abstract class StatsWrapperReadOnly
    {
        public const int MaxFreeGifts = 50;
        /// <summary>
        /// Daily cap used by GetAvailableGiftsQuantity.
        /// </summary>
        public const int MaxGiftsPerDayToAccept = 10;

        /// <summary>
        /// Window within which IsBonusGiftRequest accepts a request date, counted back from the
        /// current UTC time.
        /// </summary>
        public static readonly TimeSpan BonusPeriod = TimeSpan.FromHours(3.0);
        public UserEvent OnFreeGiftsChanged = new UserEvent("StatsWrapper.OnFreeGiftsChanged");
        public UserEvent OnFreeGiftRecipientsChanged = new UserEvent("StatsWrapper.OnFreeGiftRecipientsChanged");
        protected readonly UserCommonData CommonData;
        protected readonly UserStatsData StatsData;

        protected StatsWrapperReadOnly(User user)
        {
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            StatsData = user.GameData.StatsData.MustBeUpdatable();
        }

        public DateTime LastSignInTime
        {
            get { return CommonData.LastSignInTime; }
        }

        public DateTime? LastSignInTimePrev
        {
            get { return CommonData.LastSignInTimePrev; }
        }

        public DateTime RegistratinTime
        {
            get { return CommonData.RegistrationTime; }
        }

        /// <summary>
        /// True when this sign-in is the first of its day: there was no earlier sign-in or it fell
        /// on an earlier date.
        /// </summary>
        public bool IsFirstSignInToday
        {
            get { return LastSignInTimePrev == null || LastSignInTimePrev.Value.Date < LastSignInTime.Date; }
        }

        public IEnumerable<int> BoughtTroopKitIds
        {
            // List-backed properties return a read-only wrapper around the live list, or an empty
            // sequence when the list is null, so callers cannot change the data through them.
            get { return CommonData.BoughtTroopKitIds != null ? CommonData.BoughtTroopKitIds.AsReadOnly() : Enumerable.Empty<int>(); }
        }

        public IEnumerable<int> BoughtResourceKitIds
        {
            get { return CommonData.BoughtResourceKitIds != null ? CommonData.BoughtResourceKitIds.AsReadOnly() : Enumerable.Empty<int>(); }
        }

        public IEnumerable<AllianceAchievementForUser> AllianceAchievements
        {
            get { return StatsData.AllianceAchievements != null ? StatsData.AllianceAchievements.AsReadOnly() : Enumerable.Empty<AllianceAchievementForUser>(); }
        }

        public ReadOnlyCollection<Deposit> Deposits
        {
            // Unlike the other collection properties, this returns null rather than an empty
            // collection when there is no list, so callers must check for null.
            get { return StatsData.Deposits != null ? StatsData.Deposits.AsReadOnly() : null; }
        }

        public IEnumerable<Achievement> Achievements
        {
            get { return StatsData.Achievements; }
        }

        public FreeGiftsInfo FreeGifts
        {
            get { return StatsData.FreeGifts; }
        }

        /// <summary>
        /// Maps each statistic id to the counter behind it and widens it to double. Resource
        /// statistics read single fields of MinedResources or TreasuresCollected, and
        /// ResourcesMining uses the Capacity() of all mined resources. Any id not listed throws
        /// ArgumentOutOfRangeException, so a new StatsTypeId needs a case here before quests use
        /// it.
        /// </summary>
        public double GetValue(StatsTypeId typeId)
        {
            switch (typeId)
            {
                case StatsTypeId.RatingTop10:
                    return StatsData.ReachedTop10;
                case StatsTypeId.RatingWin:
                    return StatsData.WonRating;
                case StatsTypeId.SectorsLiberation:
                    return StatsData.LiberatedOtherSectors;
                case StatsTypeId.ReinforcementsSent:
                    return StatsData.ReinforcementTroopsSent;
                case StatsTypeId.FunctionalBuildings:
                    return StatsData.FunctionalBuildingsFinished;
                case StatsTypeId.FunctionalBuildingsUpgrade:
                    return StatsData.FunctionalBuildingsUpgraded;
                case StatsTypeId.DecorBuildings:
                    return StatsData.DecorBuildingsFinished;
                case StatsTypeId.DefensiveBuildings:
                    return StatsData.DefensiveBuildingsFinished;
                case StatsTypeId.ResourcesMining:
                    return StatsData.MinedResources.Capacity();
                case StatsTypeId.MoneyMining:
                    return StatsData.MinedResources.Money;
                case StatsTypeId.TitaniteMining:
                    return StatsData.MinedResources.Titanite;
                case StatsTypeId.UraniumMining:
                    return StatsData.MinedResources.Uranium;
                case StatsTypeId.TechnologiesLearning:
                    return StatsData.TechnologiesLearned;
                case StatsTypeId.TechnologiesUpgrading:
                    return StatsData.TechnologiesUpgraded;
                case StatsTypeId.InfantryTroopsTraining:
                    return StatsData.InfantryTroopsBuilt;
                case StatsTypeId.ArmouredTroopsTraining:
                    return StatsData.ArmouredTroopsBuilt;
                case StatsTypeId.ArtilleryTroopsTraining:
                    return StatsData.ArtilleryTroopsBuilt;
                case StatsTypeId.AerospaceTroopsTraining:
                    return StatsData.AerospaceTroopsBuilt;
                case StatsTypeId.AttackingTroopsTraining:
                    return StatsData.AttackingTroopsBuilt;
                case StatsTypeId.DefensiveTroopsTraining:
                    return StatsData.DefensiveTroopsBuilt;
                case StatsTypeId.SuccessfulIntelligence:
                    return StatsData.SuccessfulIntelligenceCount;
                case StatsTypeId.InvitedFriends:
                    return StatsData.FriendsInvitedCount;
                case StatsTypeId.ClanMembers:
                    return StatsData.ClanMembers;
                case StatsTypeId.OwnOffersAccepted:
                    return StatsData.OwnOffersAccepted;
                case StatsTypeId.TitaniumTreasureBoxes:
                    return StatsData.TreasuresCollected.Titanite;
                case StatsTypeId.UraniumTreasureBoxes:
                    return StatsData.TreasuresCollected.Uranium;
                case StatsTypeId.MoneyTreasureBoxes:
                    return StatsData.TreasuresCollected.Money;
                case StatsTypeId.CyborgsCreated:
                    return StatsData.CyborgsCreated;
                case StatsTypeId.CaravansSent:
                    return StatsData.CaravansSent;
                case StatsTypeId.DailyQuestCompleted:
                    return StatsData.DailyQuestCompleted;
                case StatsTypeId.AllianceDailyQuestCompleted:
                    return StatsData.AllianceDailyQuestComoleted;
                case StatsTypeId.VipDailyQuestCompleted:
                    return StatsData.VipDailyQuestCompleted;
                case StatsTypeId.SuccessfulAttack:
                    return StatsData.SuccessfulAttackCount;
                default:
                    throw new ArgumentOutOfRangeException("typeId");
            }
        }

        /// <summary>
        /// For every level of every stats quest type, computes the percentage of RequiredValue
        /// reached, capped at 100. It reports that percentage under each non-empty Game Center and
        /// Google Play id. Levels at 0 percent are left out. Two levels sharing an id make
        /// Dictionary.Add throw ArgumentException before anything is reported.
        /// </summary>
        public void ProcessSocialAchievements()
        {
            var statsTypes = StaticData.Current.QuestData.StatsQuestTypes;
            if (statsTypes == null) return;

            var founded = new Dictionary<string, int>();
            var foundedGp = new Dictionary<string, int>();

            foreach (var type in statsTypes)
            {
                var value = GetValue(type.StatsId);

                foreach (var item in type.Levels)
                {
                    // Example: value 30 with RequiredValue 120 gives 25, while value 250 with
                    // RequiredValue 100 gives 250, capped to 100. Math.Round uses banker's
                    // rounding, so 12.5 becomes 12.
                    var percent = (int) Math.Min(Math.Round(value/item.RequiredValue*100), 100);
                    if (percent <= 0) continue;

                    var cid = item.GameCenterId;
                    var pid = item.GooglePlayId;
                    if (!string.IsNullOrEmpty(cid)) founded.Add(cid, percent);
                    if (!string.IsNullOrEmpty(pid)) foundedGp.Add(pid, percent);
                }
            }

			AppModel.Social.GooglePlay.ReportAchievement(foundedGp);
			AppModel.Social.GameCenter.ReportAchievement(founded);
        }

        /// <summary>
        /// Parses the string with DateTime.TryParse and returns true when the date lies at most
        /// BonusPeriod before now in UTC. For example, two hours ago gives true and four hours ago
        /// gives false. A future date yields a negative difference and also returns true. A null,
        /// empty or unparsable string returns false. A parsed time without a zone is treated as
        /// local time by ToUniversalTime.
        /// </summary>
        public bool IsBonusGiftRequest(string requestDate)
        {
            if (requestDate == null || string.IsNullOrEmpty(requestDate))
                return false;

            DateTime date;
            if (DateTime.TryParse(requestDate, out date))
                return (DateTime.UtcNow - date.ToUniversalTime()) <= BonusPeriod;
            
            return false;
        }

        /// <summary>
        /// Builds a new Resources whose second, third and fourth constructor arguments are half of
        /// the gift's money, uranium and titanite, each passed through Math.Round. The remaining
        /// three arguments are zero, and the gift itself is not changed.
        /// </summary>
        public Resources RecalculateExpiredGift(FreeGift gift)
        {
            return new Resources(
                0,
                Math.Round(gift.Resources.Money / 2),
                Math.Round(gift.Resources.Uranium / 2),
                Math.Round(gift.Resources.Titanite / 2),
                0,
                0);
        }

        /// <summary>
        /// When gifts are waiting, returns how many more may be accepted today: after three
        /// acceptances, 10 - 3 = 7. With no gift info or an empty gift list it returns 0.
        /// </summary>
        public int GetAvailableGiftsQuantity()
        {
            return FreeGifts != null && FreeGifts.Gifts.Count > 0 ? 
                (MaxGiftsPerDayToAccept - FreeGifts.AcceptedToday) : 0;
        }

        /// <summary>
        /// Adds up one bonus value, picked by func, over every active alliance achievement with a
        /// level above zero. Achievements whose type is unknown to the static data, or listed in
        /// DisabledAchievementTypes, are skipped. With no achievement list the sum is 0. For
        /// example, two qualifying achievements whose func results are 0.05 and 0.1 give 0.15.
        /// </summary>
        public double GetAchievementBonusSum(Func<AlianceAchievementBonusInfo, double> func)
        {
            double sum = 0;
            if (StatsData.AllianceAchievements != null)
                foreach (var achievement_for_user in StatsData.AllianceAchievements.Where(a => a.Level > 0 && a.Active))
                {
                    var type = StaticData.Current.AllianceData.GetAchievementType(achievement_for_user.TypeId);
                    if (type == null || StaticData.Current.AllianceData.DisabledAchievementTypes != null && StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int) type.TypeId)) continue;
                    var info = type.GetLevelInfo(achievement_for_user.Level);

                    sum += func(info.BonusInfo);
                } 
            return sum;
        }
    }
}
