/*
 * Turns raid location bonuses into a list of trophy item contexts for display.
 * CreateTrophyItemContextList adds troops first, then skill points, then resources through
 * GetResourceBonuses. GetResourceBonuses appends one item per resource type with a positive
 * amount, in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.SideMissions
{
    public static class RaidLocationRewardHelper
    {
        #region Methods

        public static List<TrophyItemContext> CreateTrophyItemContextList(RaidLocationStoryBonus bonuses, bool trimmedFormat = false, bool switchItemValues = false, bool hasAllWorkers = false)
        {
            var trophiesList = new List<TrophyItemContext>();

            // Adds one item per troop type in CountByType, with its key cast to TroopsTypeId. Null
            // troops or zero skill points add nothing.
            if (bonuses.Troops != null)
            {
                trophiesList.AddRange(from troop in bonuses.Troops.CountByType
                                      select new TrophyItemContext().Set((TroopsTypeId)troop.Key, troop.Value));
            }
            if (bonuses.SkillPoints > 0)
            {
                trophiesList.Add(new TrophyItemContext().Set(TrophyItemContext.TrophyTypes.SkillPoints, bonuses.SkillPoints));
            }

            if (bonuses.Resources != null)
            {
                // Resource items here never show pack quantities and use a count of 0.
                GetResourceBonuses(bonuses.Resources, ref trophiesList, switchResourceValues: switchItemValues, showPacksQuantity: false);
            }
            return trophiesList;
        }


        /// <summary>
        /// Appends to the given list and skips amounts of zero or less, so Money 500 with Uranium 0
        /// adds only a Money item.
        /// </summary>
        public static void GetResourceBonuses(Resources resources, ref List<TrophyItemContext> trophiesList, int count = 0, bool switchResourceValues = false, bool showPacksQuantity = true)
        {
            if (resources.Uranium > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Uranium, resources.Uranium, count, switchResourceValues, showPacksQuantity));
            if (resources.Titanite > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Titanite, resources.Titanite, count, switchResourceValues, showPacksQuantity));
            if (resources.Money > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Money, resources.Money, count, switchResourceValues, showPacksQuantity));
            if (resources.GoldMoney > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.GoldMoney, resources.GoldMoney, count, switchResourceValues, showPacksQuantity));
            if (resources.Biochips > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.Biochips, resources.Biochips, count, switchResourceValues, showPacksQuantity));
            // Black crystals always pass false for showPacksQuantity, whatever the argument.
            if (resources.BlackCrystals > 0)
                trophiesList.Add(new TrophyItemContext().Set(ResourceTypeId.BlackCrystals, resources.BlackCrystals, count, switchResourceValues, false));
        }

        #endregion
    }
}
