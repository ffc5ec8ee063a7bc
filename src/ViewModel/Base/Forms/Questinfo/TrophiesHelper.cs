/*
 * Builds the lists of reward entries that trophy views show, from prizes, quest bonuses, quest
 * states and single market items. The prize, bonuses and quest-state overloads share
 * GetCommonTrophies for the kinds that prizes and bonuses have in common. Market items are
 * expanded by GetTrophiesContexts, where the first data block found on an item picks the entry
 * kind. Every entry is built by Make, which copies the format flag from MakerParams. A null
 * MakerParams is replaced with defaults.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    /// <summary>
    /// Turns prizes and market items into the reward entries (Trophies.Parameters) that trophy
    /// item contexts show. Prize entries come in a fixed order: experience, troops, skill points,
    /// VIP points, market items, resources, workers, then construction blocks, inventory items,
    /// alliance and dragon rewards. Zero amounts add nothing.
    /// </summary>
    public static class TrophiesHelper
    {
        /// <summary>
        /// Options copied onto each entry made; a null argument becomes a default instance, with
        /// both flags false.
        /// </summary>
        public class MakerParams
        {
            /// <summary>
            /// Values are shown number-formatted.
            /// </summary>
            public bool ValueFormatRequired;

            /// <summary>
            /// Alliance resources are left out of the list.
            /// </summary>
            public bool DoNotShowAllianceReward;
        }

        /// <summary>
        /// Gives the shared kinds first, then the kinds only prizes carry. For example, a prize
        /// with 500 experience, 100 money and 2 construction blocks gives Experience 500, then
        /// Resources money with DoubleValue 100 and count 0, then ConstructionBlocks 2.
        /// </summary>
        public static List<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, UserPrize prize, MakerParams makerParams = null)
        {
            if (prize == null) return new List<Trophies.Parameters>();
            makerParams = makerParams ?? new MakerParams();
            var result = GetCommonTrophies(user, prize.Experience, prize.Troops, prize.SkillPoints, prize.VipPoints,
                prize.BlackMarketItems, prize.Resources, prize.ConstructionWorkers, makerParams);

            // Zero or negative block counts add nothing.
            if (prize.ConstructionBlocks > 0)
                result.Add(Make(Trophies.Types.ConstructionBlocks, prize.ConstructionBlocks, makerParams));

            if (prize.InventoryItems != null)
            {
                foreach (var inventoryItem in prize.InventoryItems)
                {
                    // Each inventory item becomes its own entry with count 1, so two equal items
                    // give two entries.
                    var trophy = Make(Trophies.Types.InventoryItem, 1, makerParams);
                    trophy.QuestInventoryItem = inventoryItem;
                    result.Add(trophy);
                }
            }

            // DoNotShowAllianceReward drops only the alliance entries; dragon rewards still show.
            if (prize.AllianceResources != null && !makerParams.DoNotShowAllianceReward)
            {
                AddAllianceResource(result, AllianceResourceType.Cash, prize.AllianceResources.Cash, makerParams);
                AddAllianceResource(result, AllianceResourceType.TechPoints, prize.AllianceResources.TechPoints, makerParams);
            }

            if (prize.DragonResources != null)
            {
                // Each dragon resource is added only when it is above zero, in the order Jade,
                // Ruby, Opal.
                AddDragonResource(result, DragonResourceTypeId.Jade, prize.DragonResources.Jade, makerParams);
                AddDragonResource(result, DragonResourceTypeId.Ruby, prize.DragonResources.Ruby, makerParams);
                AddDragonResource(result, DragonResourceTypeId.Opal, prize.DragonResources.Opal, makerParams);
            }

            // Dragon points are left out when they are null or not above zero.
            if (prize.DragonPoints.HasValue && prize.DragonPoints.Value > 0)
                result.Add(Make(Trophies.Types.DragonPoints, prize.DragonPoints.Value, makerParams));

            return result;
        }

        /// <summary>
        /// Quest bonuses hold the prize kinds that come first in a prize, in the same order.
        /// </summary>
        public static List<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, QuestBonuses bonuses, MakerParams makerParams = null)
        {
            if (bonuses == null) return new List<Trophies.Parameters>();
            return GetCommonTrophies(user, bonuses.Experience, bonuses.Troops, bonuses.SkillPoints, bonuses.VipPoints,
                bonuses.BlackMarketItems, bonuses.Resources, bonuses.ConstructionWorkers, makerParams ?? new MakerParams());
        }

        /// <summary>
        /// A quest state's rewards: the fixed bonuses (the state's own, else the quest's), then one
        /// group a selectable slot, whose options carry their bonus id in SelectableId.
        /// </summary>
        public static List<Trophies.Parameters> GetTrophyItemContexts(UserReadContext user, QuestState state, MakerParams makerParams = null)
        {
            // state must not be null. A quest missing from the user's list still yields the
            // state's own bonuses, but no selectable groups.
            var quest = user.Quests[state.QuestId];
            // The state's bonuses replace the quest's instead of adding to them; if both are null
            // the list starts empty.
            var result = GetTrophyItemContexts(user, state.Bonuses ?? (quest != null ? quest.Bonuses : null), makerParams);
            if (quest == null || quest.SelectableBonuses == null) return result;
            foreach (var slot in quest.SelectableBonuses)
            {
                var options = new List<Trophies.Parameters>();
                // Options from all bonus sets of a slot go into one flat list, each tagged with
                // the BonusesId of the set it came from.
                foreach (var bonuses in slot.Bonuses)
                {
                    foreach (var option in GetTrophyItemContexts(user, bonuses, makerParams))
                    {
                        option.SelectableId = bonuses.BonusesId;
                        options.Add(option);
                    }
                }
                // A slot whose sets give no entries adds no group.
                if (options.Count > 0)
                    result.Add(new Trophies.Parameters { Selectable = options });
            }
            return result;
        }

        /// <summary>
        /// Builds the shared kinds in display order. Experience and workers are skipped only when
        /// they are zero, so a negative value still adds an entry, while skill and VIP points must
        /// be above zero.
        /// </summary>
        private static List<Trophies.Parameters> GetCommonTrophies(UserReadContext user, long experience, Troops troops, int skillPoints,
            int vipPoints, Dictionary<int, int> blackMarketItems, Resources resources, int constructionWorkers, MakerParams makerParams)
        {
            var result = new List<Trophies.Parameters>();
            if (experience != 0)
                result.Add(Make(Trophies.Types.Experience, experience, makerParams));

            if (troops != null && troops.CountByType != null)
            {
                foreach (var troop in troops.CountByType)
                {
                    // Troop types with a zero count are skipped, and the dictionary key is cast to
                    // the troop type id.
                    if (troop.Value == 0) continue;
                    var trophy = Make(Trophies.Types.Troops, troop.Value, makerParams);
                    trophy.Troop = (TroopsTypeId)troop.Key;
                    result.Add(trophy);
                }
            }

            if (skillPoints > 0)
                result.Add(Make(Trophies.Types.SkillPoints, skillPoints, makerParams));

            if (vipPoints > 0)
                result.Add(Make(Trophies.Types.VipPoints, vipPoints, makerParams));

            if (blackMarketItems != null)
            {
                foreach (var item in blackMarketItems)
                {
                    // The key is the market item type id, and the value is the number of pieces,
                    // passed on as count.
                    var data = StaticData.Current.BlackMarketData.GetType(item.Key);
                    // Ids missing from static data are skipped.
                    if (data == null) continue;
                    result.AddRange(GetTrophiesContexts(data, user, item.Value, makerParams));
                }
            }

            if (resources != null)
                AddResources(result, resources, 0, makerParams);

            if (constructionWorkers != 0)
                result.Add(Make(Trophies.Types.Worker, constructionWorkers, makerParams));
            return result;
        }

        /// <summary>
        /// The entries for count pieces of one market item: a resource pack gives one entry per
        /// resource it holds, any other item one entry of its kind. An item of no known kind
        /// gives none.
        /// </summary>
        public static List<Trophies.Parameters> GetTrophiesContexts(BlackMarketItem item, UserReadContext user, int count)
        {
            return GetTrophiesContexts(item, user, count, new MakerParams());
        }

        /// <summary>
        /// Resource packs return early with one entry per resource above zero. Each of those
        /// entries carries count, with the pack's amount in DoubleValue. Other kinds are tested in
        /// the order below, and the first data block present decides; for example, an item with
        /// both boost and chest data becomes a TimeBoost.
        /// </summary>
        private static List<Trophies.Parameters> GetTrophiesContexts(BlackMarketItem item, UserReadContext user, int count, MakerParams makerParams)
        {
            var result = new List<Trophies.Parameters>();
            if (item == null) return result;

            if (item.ResourcesData != null && item.ResourcesData.Resources != null)
            {
                AddResources(result, item.ResourcesData.Resources, count, makerParams);
                return result;
            }

            Trophies.Parameters trophy = null;
            if (item.BoostData != null)
            {
                trophy = Make(Trophies.Types.TimeBoost, count, makerParams);
                trophy.Duration = item.BoostData.TimeSeconds;
                // TimeSeconds is cast to int for the icon lookup.
                trophy.TimeBoostIndex = QuestRewardHelper.GetTimeBoosIconIndex((int)item.BoostData.TimeSeconds);
            }
            else if (item.ResourcesBoostData != null && item.ResourcesBoostData.Resources != null)
            {
                var boosted = item.ResourcesBoostData.Resources;
                trophy = Make(Trophies.Types.ResourceBoost, count, makerParams);
                trophy.DoubleValue = boosted.GetAny();
                trophy.Duration = item.ResourcesBoostData.DurationSeconds;
                // As in the quest rewards: the resource checked last wins, money over titanite
                // over uranium.
                if (boosted.Uranium != 0) trophy.ResourceBoostIndex = QuestRewardHelper.GetResourceBoostIconIndex(ResourceTypeId.Uranium);
                if (boosted.Titanite != 0) trophy.ResourceBoostIndex = QuestRewardHelper.GetResourceBoostIconIndex(ResourceTypeId.Titanite);
                if (boosted.Money != 0) trophy.ResourceBoostIndex = QuestRewardHelper.GetResourceBoostIconIndex(ResourceTypeId.Money);
            }
            else if (item.VipPointsData != null && item.VipPointsData.Points > 0)
            {
                trophy = Make(Trophies.Types.VipPointsItem, count, makerParams);
                trophy.DoubleValue = item.VipPointsData.Points;
            }
            else if (item.VipActivatorData != null)
            {
                trophy = Make(Trophies.Types.VipActivator, count, makerParams);
                trophy.Duration = item.VipActivatorData.DurationSeconds;
            }
            else if (item.ChestData != null)
            {
                trophy = Make(Trophies.Types.GemChest, count, makerParams);
                trophy.GemLevel = item.ChestData.GemLevelTo;
            }
            else if (item.GemRemovalData != null)
            {
                trophy = Make(Trophies.Types.GemRemoval, count, makerParams);
                trophy.GemLevel = item.GemRemovalData.GemLevelTo;
            }
            else if (item.SlotActivatorData != null)
                trophy = Make(Trophies.Types.GemSlotKey, count, makerParams);
            else if (item.UpdateSectorData != null)
            {
                trophy = Make(Trophies.Types.SectorUpgradeItem, count, makerParams);
                trophy.UpdateSectorType = item.UpdateSectorData.Type;
            }
            else if (item.DiscardSkillsData != null)
                trophy = Make(Trophies.Types.DiscardSkill, count, makerParams);
            else if (item.AdditionalRobberyData != null)
            {
                trophy = Make(Trophies.Types.Robberies, count, makerParams);
                trophy.DoubleValue = item.AdditionalRobberyData.AdditionalRobbery;
            }
            else if (item.ConstructionPointsData != null)
            {
                trophy = Make(Trophies.Types.ConstructionBlocks, count, makerParams);
                trophy.DoubleValue = item.ConstructionPointsData.ConstructionPoints;
            }

            // An item that matches none of the data blocks adds no entry.
            if (trophy == null) return result;
            // Both ids take the item id; resource packs return before this line and carry neither.
            trophy.TypeId = item.Id;
            trophy.BoostId = item.Id;
            result.Add(trophy);
            return result;
        }

        /// <summary>
        /// Resources are added in a fixed order: uranium, titanite, money, gold money, biochips,
        /// black crystals.
        /// </summary>
        private static void AddResources(List<Trophies.Parameters> result, Resources resources, int count, MakerParams makerParams)
        {
            AddResource(result, ResourceTypeId.Uranium, resources.Uranium, count, makerParams);
            AddResource(result, ResourceTypeId.Titanite, resources.Titanite, count, makerParams);
            AddResource(result, ResourceTypeId.Money, resources.Money, count, makerParams);
            AddResource(result, ResourceTypeId.GoldMoney, resources.GoldMoney, count, makerParams);
            AddResource(result, ResourceTypeId.Biochips, resources.Biochips, count, makerParams);
            AddResource(result, ResourceTypeId.BlackCrystals, resources.BlackCrystals, count, makerParams);
        }

        private static void AddResource(List<Trophies.Parameters> result, ResourceTypeId type, double amount, int count, MakerParams makerParams)
        {
            // Only positive amounts add an entry; for example, a pack with 0 uranium and 1000
            // titanite gives a single titanite entry.
            if (amount <= 0) return;
            var trophy = Make(Trophies.Types.Resources, count, makerParams);
            trophy.Resource = type;
            trophy.DoubleValue = amount;
            result.Add(trophy);
        }

        private static void AddAllianceResource(List<Trophies.Parameters> result, AllianceResourceType type, double amount, MakerParams makerParams)
        {
            if (amount <= 0) return;
            // Alliance and dragon entries carry count 0 and keep the amount in DoubleValue.
            var trophy = Make(Trophies.Types.AllianceResources, 0, makerParams);
            trophy.AllianceResourceType = type;
            trophy.DoubleValue = amount;
            result.Add(trophy);
        }

        private static void AddDragonResource(List<Trophies.Parameters> result, DragonResourceTypeId type, double amount, MakerParams makerParams)
        {
            if (amount <= 0) return;
            var trophy = Make(Trophies.Types.DragonResources, 0, makerParams);
            trophy.DragonResource = type;
            trophy.DoubleValue = amount;
            result.Add(trophy);
        }

        /// <summary>
        /// Count is a long so that experience fits unchanged, and int counts widen to it.
        /// </summary>
        private static Trophies.Parameters Make(Trophies.Types type, long count, MakerParams makerParams)
        {
            return new Trophies.Parameters
            {
                Trophy = type,
                Count = count,
                NumberFormatRequired = makerParams.ValueFormatRequired
            };
        }
    }
}
