/*
 * Turns a quest's reward bundle into a flat list of TrophyItemContext entries for the reward view.
 * CreateTrophyItemContextList checks the bonus kinds in a fixed order and appends one entry for
 * each reward that is present. Black market items go through GetBlackMarketItems, which looks each
 * id up in StaticData and turns it into a time boost, resource boost, resource pack, VIP points or
 * VIP activator entry. Plain resources go through GetResourceBonuses. The two icon-index helpers
 * pick sprite indices for boosts, and every call builds new context objects with nothing cached.
 */
namespace Assets.ViewModel.Forms.Questinfo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Assets.Model.Common.Misc;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Quests.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Troops;
    using Assets.ViewModel.Controls;

    public static class QuestRewardHelper
    {
        /// <summary>
        /// Chooses how VIP point items are shown: Small folds the item count into one total, while
        /// Normal keeps points per item and item count as separate values.
        /// </summary>
        public enum RewardDisplayMode
        {
            Small,
            Normal
        }

        /// <summary>
        /// Overload that lets callers pick only the display mode and trimming; switchItemValues and
        /// hasAllWorkers stay false.
        /// </summary>
        public static List<TrophyItemContext> CreateTrophyItemContextList(QuestBonuses bonuses, RewardDisplayMode displayMode, bool trimmedFormat = false) { return CreateTrophyItemContextList(bonuses, trimmedFormat, displayMode: displayMode); }
        /// <summary>
        /// Entries come out in the order of the checks below: experience, troops, skill points, VIP
        /// points, black market items, resources, then workers. bonuses itself must not be null,
        /// but its nullable sub-collections are checked. When hasAllWorkers is true, the worker
        /// reward is left out even if ConstructionWorkers is set.
        /// </summary>
        public static List<TrophyItemContext> CreateTrophyItemContextList(QuestBonuses bonuses, bool trimmedFormat=false, bool switchItemValues=false, bool hasAllWorkers = false, RewardDisplayMode displayMode=RewardDisplayMode.Normal)
        {
            var bonusesList = new List<TrophyItemContext>();
            // The != 0 test lets a negative experience value still produce an entry, whereas skill
            // and VIP points below must be positive.
            if (bonuses.Experience != 0)
            {
                bonusesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Experience, bonuses.Experience));
            }

            if (bonuses.Troops != null)
            {
                // Adds one entry per troop type: the dictionary key is cast to TroopsTypeId and
                // the value is passed as the unit count.
                bonusesList.AddRange(bonuses.Troops.CountByType.Select(troop => new TrophyItemContext().Set((TroopsTypeId)troop.Key, troop.Value)));
            }

            if (bonuses.SkillPoints > 0)
            {
                bonusesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.SkillPoints, bonuses.SkillPoints));
            }

            if (bonuses.VipPoints > 0)
            {
                bonusesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.VipPoints, bonuses.VipPoints));
            }

            if (bonuses.BlackMarketItems != null && bonuses.BlackMarketItems.Count != 0)
            {
                bonusesList.AddRange(GetBlackMarketItems(bonuses.BlackMarketItems, trimmedFormat, switchItemValues, displayMode));
            }

            if (bonuses.Resources != null)
            {
                // Quest resources are shown as plain amounts, with count 0 and showPacksQuantity
                // false, unlike resource packs that come in as black market items.
                GetResourceBonuses(bonuses.Resources, ref bonusesList, 0, switchItemValues, false);
            }

            if(!hasAllWorkers && bonuses.ConstructionWorkers != 0)
            {
                bonusesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Worker, 0, bonuses.ConstructionWorkers));
            }

            return bonusesList;
        }

        /// <summary>
        /// Takes items as a map of item id to count. Ids missing from BlackMarketData yield null
        /// and are removed by the Where filter. Items with ResourcesData append their resource
        /// entries straight into trophiesList while the query runs, and the pack item itself yields
        /// null.
        /// </summary>
        public static IEnumerable<TrophyItemContext> GetBlackMarketItems(Dictionary<int, int> bonuses, bool trimmedFormat = false, bool switchItemValues = false, RewardDisplayMode displayMode=RewardDisplayMode.Normal)
        {
            var trophiesList = new List<TrophyItemContext>();
            trophiesList.AddRange(bonuses
                .Select(item =>
                    {
                        var trophy = new TrophyItemContext();
                        var data = StaticData.Current.BlackMarketData.GetType(item.Key);
                        
                        if(data == null)
                        {
                            return null;
                        }

                        if (data.BoostData != null)
                        {
                            // The label is the boost duration in the full date format, and the
                            // icon comes from the duration bucket; for example, 600 seconds gives
                            // icon 3.
                            trophy.Set(
                                TrophyItemContext.TrophyTypes.TimeBoost,
                                DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(data.BoostData.TimeSeconds), DateFormatModes.Full, false, false),
                                item.Value,
                                GetTimeBoosIconIndex((int)data.BoostData.TimeSeconds),
                                0,
                                data.Id);
                        }

                        if (data.ResourcesBoostData != null)
                        {
                            int icon = 0;
                            // Each nonzero resource share overwrites icon, so when several are set
                            // the last one checked wins: Money beats Titanite, which beats
                            // Uranium.
                            if (Math.Abs(data.ResourcesBoostData.Resources.Uranium) > Double.Epsilon)
                            {
                                icon = GetResourceBoostIconIndex(ResourceTypeId.Uranium);
                            }

                            if (Math.Abs(data.ResourcesBoostData.Resources.Titanite) > Double.Epsilon)
                            {
                                icon = GetResourceBoostIconIndex(ResourceTypeId.Titanite);
                            }

                            if (Math.Abs(data.ResourcesBoostData.Resources.Money) > Double.Epsilon)
                            {
                                icon = GetResourceBoostIconIndex(ResourceTypeId.Money);
                            }

                            // Invariant culture keeps '.' as the decimal separator on any device
                            // locale. For a GetAny() value of 10, the trimmed form is "10%" and
                            // the normal form is "+10%".
                            var format = trimmedFormat
                                             ? string.Format("{0}{1}", data.ResourcesBoostData.Resources.GetAny().ToString(CultureInfo.InvariantCulture), "%")
                                             : string.Format(
                                                 "{0}{1}{2}",
                                                 "+",
                                                 data.ResourcesBoostData.Resources.GetAny().ToString(CultureInfo.InvariantCulture),
                                                 "%");
                            trophy.Set(TrophyItemContext.TrophyTypes.ResourceBoost, format, item.Value, 0, icon, data.Id, switchItemValues);
                        }

                        if (data.ResourcesData != null)
                        {
                            // item.Value is passed as count, so each resource entry carries the
                            // number of packs. Returning null keeps the pack from adding a second
                            // entry and skips the VIP checks below.
                            GetResourceBonuses(data.ResourcesData.Resources, ref trophiesList, item.Value, switchItemValues, true);
                            return null;
                        }
                        
                        if (data.VipPointsData != null && data.VipPointsData.Points > 0)
                        {
                            // For 50 points per item and 3 items, Normal passes 50 and 3
                            // separately, while Small passes a single total of 150.
                            if(displayMode == RewardDisplayMode.Normal)
                            {
                                trophy.Set(TrophyItemContext.TrophyTypes.VipPointsItem, data.VipPointsData.Points, bonuses[item.Key]);
                            }
                            else
                            {
                                trophy.Set(TrophyItemContext.TrophyTypes.VipPoints, data.VipPointsData.Points * bonuses[item.Key]);
                            }
                        }

                        if(data.VipActivatorData != null)
                        {
                            trophy.Set(TrophyItemContext.TrophyTypes.VipActivator, data.VipActivatorData.DurationSeconds, item.Value);

                        }

                        return trophy;
                    })
                .Where(context => context != null));
            return trophiesList;
        }

        /// <summary>
        /// Appends one entry to the caller's list for each resource with a positive amount, in the
        /// fixed order Uranium, Titanite, Money, GoldMoney, Biochips, BlackCrystals; zero or
        /// negative amounts are skipped. count is the pack count (0 for quest rewards), and the two
        /// flags are passed through to Set.
        /// </summary>
        public static void GetResourceBonuses(Resources resources, ref List<TrophyItemContext> trophiesList, int count = 0, bool switchResourceValues = false, bool showPacksQuantity=true)
        {
            if(resources.Uranium > 0.0)
            {
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Uranium, resources.Uranium, count, switchResourceValues, showPacksQuantity, false));
            }

            if(resources.Titanite > 0.0)
            {
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Titanite, resources.Titanite, count, switchResourceValues, showPacksQuantity, false));
            }

            if(resources.Money > 0.0)
            {
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Money, resources.Money, count, switchResourceValues, showPacksQuantity, false));
            }

            if (resources.GoldMoney > 0.0)
            {
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.GoldMoney, resources.GoldMoney, count, switchResourceValues, showPacksQuantity, false));
            }

            if (resources.Biochips > 0.0)
            {
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Biochips, resources.Biochips, count, switchResourceValues, showPacksQuantity, false));
            }

            if (resources.BlackCrystals > 0.0)
            {
                // BlackCrystals always pass false for showPacksQuantity, whatever the caller
                // asked.
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.BlackCrystals, resources.BlackCrystals, count, switchResourceValues, false, false));
            }
        }

        /// <summary>
        /// Maps the three boostable resources to indices 0, 1 and 2. Any other resource throws, so
        /// callers may pass only Uranium, Titanite or Money.
        /// </summary>
        public static int GetResourceBoostIconIndex(ResourceTypeId resource)
        {
            switch(resource)
            {
                case ResourceTypeId.Uranium: return 0;
                case ResourceTypeId.Titanite: return 1;
                case ResourceTypeId.Money: return 2;
                default: throw new Exception("Unknown resource boost icon index.");
            } 
        }

        /// <summary>
        /// Buckets a boost duration in seconds into an icon index. For example, 45 or 120 gives 0,
        /// 240 gives 1, 450 gives 2, 700 gives 3, 1200 gives 4, 2000 gives 5, 7200 gives 6, 20000
        /// gives 7, 30000 gives 9, and 50000 or 100000 gives 10. Zero or negative input throws
        /// ArgumentException.
        /// </summary>
        public static int GetTimeBoosIconIndex(int time)
        {
            if(time <= 0)
            {
                throw new ArgumentException("Wrong time boost type");    
            }

            if (time <= 60)
            {
                return 0;
            }

            if (time > 60 && time < 180)
            {
                return 0;
            }

            if(time >= 180 && time < 300)
            {
                return 1;
            }

            if(time >= 300 && time < 600)
            {
                return 2;
            }

            if(time >= 600 && time < 900)
            {
                return 3;
            }

            if (time >= 900 && time < 1800)
            {
                return 4;
            }

            if(time >= 1800 && time < 3600)
            {
                return 5;
            }

            if(time >= 3600 && time < 14400)
            {
                return 6;
            }

            if(time >= 14400 && time < 28800)
            {
                return 7;
            }

            if(time >= 28800 && time < 3600)
            {
                return 8;
            }

            if (time >= 28800 && time < 43200)
            {
                return 9;
            }

            if(time >= 43200 && time < 86400)
            {
                return 10;
            }

            if (time >= 86400)
            {
                return 10;
            }

            throw new ArgumentException("Wrong time boost type");    
        }
    }
}
