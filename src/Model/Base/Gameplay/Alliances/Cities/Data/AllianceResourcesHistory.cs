using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// Log of the alliance city's income and spending. Each item holds the signed resources and at
    /// most one source that tells where they came from or went.
    /// </summary>
    public class AllianceResourcesHistory
    {
        [Json("i")] public List<Item> Items = new List<Item>();

        /// <summary>
        /// Logs the resources now, with no source yet; the caller names the source on the item.
        /// </summary>
        public Item Add(AllianceResources resources)
        {
            var item = new Item { Resources = resources.Clone(), Time = AppModel.ServerTime.UtcNow };
            Items.Add(item);
            return item;
        }

        public class Item
        {
            [Json("r")] public AllianceResources Resources;
            [Json("t")] public DateTime Time;
            [Json("c")] public bool Canceled;
            [Json("cu")] public UserSource CityUpgrade;
            [Json("tu")] public TechnologyUpgradeSource CityTechnologyUpgrade;
            [Json("cd")] public LevelSource CityDowngrade;
            [Json("cc")] public LevelSource CityCancelUpgrade;
            [Json("mb")] public MissionBonusSource MissionBonusObtain;
            [Json("qb")] public QuestBonusSource QuestBonusObtain;
            [Json("rb")] public UserSource ResourcesBuy;
        }

        public class UserSource
        {
            [Json("u")] public long UserId;
        }

        public class LevelSource
        {
            [Json("l")] public int Level;
        }

        public class TechnologyUpgradeSource
        {
            [Json("t")] public int TechnologyTypeId;
            [Json("l")] public int ToLevel;
        }

        public class MissionBonusSource
        {
            [Json("m")] public AllianceMissionStatsType MissionStatsType;
        }

        public class QuestBonusSource
        {
            [Json("n")] public string TournamentName;
        }
    }

    public static class AllianceResourcesHistoryExtensions
    {
        /// <summary>
        /// Names the cancelled city upgrade as the source; an empty change logs no item (null).
        /// </summary>
        public static void LogCityCancelUpgrade(this AllianceResourcesHistory.Item item, int level)
        {
            if (item != null)
                item.CityCancelUpgrade = new AllianceResourcesHistory.LevelSource { Level = level };
        }

        public static void LogCityDowngrading(this AllianceResourcesHistory.Item item, int level)
        {
            if (item != null)
                item.CityDowngrade = new AllianceResourcesHistory.LevelSource { Level = level };
        }
    }
}
