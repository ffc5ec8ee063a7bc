/*
 * Builds the display list of reward entries for a UserPrize: experience, troops, skill points,
 * black market items and plain resources. Black market items are looked up in static data and
 * become time-boost or resource-boost entries. Items whose static data holds resources are
 * expanded through QuestRewardHelper straight into the list being built. The optional flags carry
 * formatting choices down to each entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Common.Misc;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Controls;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;

namespace Assets.ViewModel.Forms.Questinfo
{
    public static class PrizeHelper
    {
        public static List<TrophyItemContext> CreateTrophyItemContextList(UserPrize bonuses, bool trimmedFormat = false, bool switchItemValues=false, bool hasAllWorkers=false)
        {
            var trophiesList = new List<TrophyItemContext>();

            // Any non-zero experience is shown, negative included, while skill points below show
            // only when greater than zero.
            if (bonuses.Experience != 0)
            {
                trophiesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.Experience, bonuses.Experience));
            }

            if (bonuses.Troops!=null)
            {
                // Each troop type key with its count becomes one entry, cast to TroopsTypeId.
                trophiesList.AddRange(bonuses.Troops.
                    CountByType.
                    Select(troop => new TrophyItemContext().Set((Model.Gameplay.Troops.TroopsTypeId)troop.Key, troop.Value)));
            }

            if (bonuses.SkillPoints>0)
            {
                trophiesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.SkillPoints, bonuses.SkillPoints));
            }

            if (bonuses.BlackMarketItems != null &&bonuses.BlackMarketItems.Count > 0)
            {
                trophiesList.AddRange(bonuses.BlackMarketItems.Select(item =>
                {
                    var itemContext = new TrophyItemContext();
                    
                    var blackMarketItem = StaticData.Current.BlackMarketData.GetType(item.Key);
                    // Item keys unknown to static data yield null, and the Where filter at the end
                    // drops them.
                    if (blackMarketItem == null)
                    {
                        return null;
                    }

                    // TIME BOOST
                    if (blackMarketItem.BoostData != null)
                    {
                        // The label is the boost duration in full date format, the count is the
                        // owned quantity for this key, and the icon index is picked from the
                        // duration in whole seconds.
                        itemContext.Set(TrophyItemContext.TrophyTypes.TimeBoost, DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(blackMarketItem.BoostData.TimeSeconds), mode: DateFormatModes.Full), bonuses.BlackMarketItems[item.Key], QuestRewardHelper.GetTimeBoosIconIndex((int)blackMarketItem.BoostData.TimeSeconds), 0, blackMarketItem.Id);
                    }

                    // RESOURCE BOOST
                    if (blackMarketItem.ResourcesBoostData != null)
                    {
                        // Stays 0 when no resource amount is non-zero. The checks run Uranium,
                        // Titanite, Money, so a later non-zero resource overrides an earlier one
                        // and Money wins when several are set.
                        var icoIndex = 0;

                        if (Math.Abs(blackMarketItem.ResourcesBoostData.Resources.Uranium) > double.Epsilon)
                        {
                            icoIndex = QuestRewardHelper.GetResourceBoostIconIndex(Model.Gameplay.Common.ResourceTypeId.Uranium);
                        }

                        if (Math.Abs(blackMarketItem.ResourcesBoostData.Resources.Titanite) > double.Epsilon)
                        {
                            icoIndex = QuestRewardHelper.GetResourceBoostIconIndex(Model.Gameplay.Common.ResourceTypeId.Titanite);
                        }

                        if (Math.Abs(blackMarketItem.ResourcesBoostData.Resources.Money) > double.Epsilon)
                        {
                            icoIndex = QuestRewardHelper.GetResourceBoostIconIndex(Model.Gameplay.Common.ResourceTypeId.Money);
                        }

                        // If GetAny returns 10, trimmed format gives "10%" and the full format
                        // gives "+10%".
                        var value = trimmedFormat
                            ? string.Format("{0}{1}", blackMarketItem.ResourcesBoostData.Resources.GetAny().ToString(CultureInfo.InvariantCulture),"%")
                            : string.Format("{0}{1}{2}", "+", blackMarketItem.ResourcesBoostData.Resources.GetAny().ToString(CultureInfo.InvariantCulture), "%");

                        itemContext.Set(TrophyItemContext.TrophyTypes.ResourceBoost, value, bonuses.BlackMarketItems[item.Key], 0, icoIndex, blackMarketItem.Id, switchItemValues);
                    }

                    // RESOURCES
                    if (blackMarketItem.ResourcesData != null)
                    {
                        // Resource entries are added directly to trophiesList using the item
                        // count, and null is returned so the item adds no entry of its own.
                        QuestRewardHelper.GetResourceBonuses(blackMarketItem.ResourcesData.Resources, ref trophiesList, item.Value, switchItemValues, true);
                        return null;
                    }

                    return itemContext;
                }).Where(context => context != null));
            }

            if (bonuses.Resources != null)
            {
                // The prize's own resources are added after all item entries.
                QuestRewardHelper.GetResourceBonuses(bonuses.Resources, ref trophiesList, switchResourceValues: switchItemValues);
            }

            return trophiesList;
        }
    }
}
