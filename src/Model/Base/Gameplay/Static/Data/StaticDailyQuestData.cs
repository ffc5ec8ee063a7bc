/*
 * Daily quest configuration mapped from short JSON keys with no logic of its own. It covers
 * refresh counts and delay, the cap on closed quests, per-kind refresh limits, bonus arrays keyed
 * by VIP level, and the quest types and descriptions.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticDailyQuestData
    {
        #region serialization

        [Json("r")]
        public int RefreshesNumberPerDay;
        
        [Json("d")]
        public double RefreshDelayHours;

        [Json("m")]
        public int MaximumClosedQuests;
        
        [Json("t")]
        public List<DailyQuestType> DailyQuestTypes;

        [Json("q")]
        public List<DailyQuestDescription> QuestDescriptions;

        [Json("rl")]
        public Dictionary<int, int> RefreshLimitByKind;

        [Json("cl")]
        public Dictionary<int, int[]> QuestCountBonusByVipLevel;
        
        #endregion
    }

    /// <summary>
    /// One quest entry; DailyQuestTypeId is a plain int with no lookup here, while Kind and
    /// Rareness are enums.
    /// </summary>
    public class DailyQuestDescription
    {
        [Json("i")]
        public int QuestId;

        [Json("t")]
        public int DailyQuestTypeId;

        [Json("n")]
        public LocalizedText Name;

        [Json("k")]
        public DailyQuestKind Kind;

        [Json("r")]
        public DailyQuestRareness Rareness;
    }

    public class DailyQuestType
    {
        [Json("i")]
        public int Id;

        [Json("n")]
        public string Name;

        [Json("l")]
        public LocalizedText NameLocalized;

        [Json("u")] 
        public string IconUrl;
    }
}
