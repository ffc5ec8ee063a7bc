/*
 * Turns game units and troop filter categories into what troop-list views show: unit states, order
 * ids, owner types, localization keys resolved through Localizer.Instance, and
 * TroopInSectorItemContext list items. Many checks compare a unit's owner or target id with
 * AppModel.UserId, so results depend on the current player's id. The list builders create an item
 * context, call Set with a Params object, and for summary items then call
 * SetGeneralTroopsParameters with the troops the item stands for. The tower slot helpers read slot
 * kinds and prices from StaticData.Current.TowerData to decide how a slot item is shown.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Helper for work with unit (not window)
    /// </summary>
    public static class UnitHelper
    {
        /// <summary>
        /// Is troops belongs to player?
        /// </summary>
        public static TroopsOwnerType GetTroopsOwnerType(TroopsFilterCategories filter, long? ownerId)
        {
            // && binds tighter than ||, so the result is Own when the owner id equals the current
            // user's id or the filter is one of OwnTroopsFilers. For example, ThisUserInBunker
            // with a null ownerId gives Own, while AllyUnit with a null ownerId gives Foreigh.
            return ownerId != null && ownerId == AppModel.UserId || OwnTroopsFilers.Contains(filter) ? TroopsOwnerType.Own : TroopsOwnerType.Foreigh;
        }

        /// <summary>
        /// Is filterCategory in FilterCategories?
        /// </summary>
        /// <param name="filterCategory">Filter category</param>
        /// <returns>Is FilterCategories contain filterCategory?</returns>
        public static bool IsAllyTroopsCategory(TroopsFilterCategories filterCategory)
        {
            // Only the three categories in AllyFilterCategories match, so AllyUnitsAll,
            // AllUnitsInEmitter and AllUnitsInAllianceCity return false here.
            return AllyFilterCategories.Contains(filterCategory);
        }

        /// <summary>
        /// Used only by IsAllyTroopsCategory; it holds the per-unit ally categories, not the
        /// aggregate ones.
        /// </summary>
        private static readonly TroopsFilterCategories[] AllyFilterCategories =
            { TroopsFilterCategories.AllyUnit, TroopsFilterCategories.AllyUnitInEmitter, TroopsFilterCategories.AllyUnitInAllianceCity }; //Ally filter categories

        /// <summary>
        /// Filter categories
        /// </summary>
        public static readonly TroopsFilterCategories[] CommonFilterCategories =
            { TroopsFilterCategories.AllFriendly, 
                TroopsFilterCategories.AllyUnitsAll, 
                TroopsFilterCategories.AllUnitsInEmitter, 
                TroopsFilterCategories.AllUnitsInAllianceCity };

        /// <summary>
        /// Each value is cast to TroopsFilterCategories in GetCommandCenterTroopsCategories. The
        /// array order sets the order of the yielded items, and the item built from the last entry
        /// is flagged as last in the list.
        /// </summary>
        private static readonly int[] CommandCenterTroopsCategory =
            { 0, 4 }; //Filter categories in command center

        /// <summary>
        /// Get header text
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <returns>Header text.</returns>
        public static string GetItemGeneralTitle(TroopsFilterCategories filter)
        {
            // Stays empty for any filter without a case, for example ThisUserAll.
            var localaizedValue = string.Empty;
            switch (filter)
            {
                case TroopsFilterCategories.AllFriendly:
                    localaizedValue = "forms-commandCenter-inSectorFriendlyTroops";
                    break;
                case TroopsFilterCategories.ThisUserInBunker:
                    localaizedValue = "forms-commandCenter-inSectorTroopsInBunker";
                    break;
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    localaizedValue = "forms-emitter-unitsTab-allUnitsInEmitter";
                    break;
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    localaizedValue = "forms-allianceCity-unitsTab-allUnitsInAllianceCity";
                    break;
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                    localaizedValue = "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
                    break;
            }
            // An empty key is returned as is without a Localize call, so unmatched filters give an
            // empty title.
            return localaizedValue != string.Empty ? Localizer.Instance.Localize(localaizedValue) : localaizedValue;
        }

        /// <summary>
        /// Get unit state
        /// </summary>
        /// <param name="unit">Unit</param>
        public static UnitState GetUnitState(Unit unit)
        {
            // The checks run in a fixed order, which decides the result when more than one state
            // object is set. For example, a unit with both StateMovingForward and
            // StateInTargetSector reports StateMovingForward.
            if (unit.StateMovingForward != null)
                return UnitState.StateMovingForward;
            if (unit.StateMovingBack != null)
                return UnitState.StateMovingBack;
            if (unit.StateInTargetSector != null)
                return UnitState.UnitStateInSector;
            if (unit.StatePendingArrival != null)
                return UnitState.UnitStatePendingArrival;
            if (unit.StatePendingDepartureBack != null)
                return UnitState.UnitStatePendingDepartureBack;
            if (unit.StateCanceling != null)
                return UnitState.UnitStateCanceling;
            // When none of the state objects is set, the result falls back to UnitStateCanceling.
            return unit.StateCancelationFailed != null ? UnitState.UnitStateCancelationFailed : UnitState.UnitStateCanceling;
        }

        /// <summary>
        /// Get moving pending unit state title
        /// </summary>
        /// <param name="unit">Unit</param>
        public static string GetMovingUnitPendingStateTitle(Unit unit)
        {
            // Returns a raw localization key, not localized text, so the caller must localize it.
            // Pending arrival takes precedence over pending departure back, and when neither is
            // set the result is an empty string.
            if (unit.StatePendingArrival != null)
                return "forms-commandCenter-movingUnits-pendingArrival";
            return unit.StatePendingDepartureBack == null ? string.Empty : "forms-commandCenter-movingUnits-pendingDepartureBack";
        }

        /// <summary>
        /// Get unit Order Id index
        /// </summary>
        /// <param name="unit">Unit</param>
        /// <returns></returns>
        public static UnitOrderId GetUnitOrderIdIndex(Unit unit)
        {
            // Trading is checked before movement, so a trading unit moving back still reports
            // Traiding.
            if (unit.TradingPayload != null)
                return UnitOrderId.Traiding;
            // A returning unit whose TargetUserId is not 0 reports ReturnFriendly; a target id of
            // 0 reports plain Return.
            if (unit.StateMovingBack != null)
                return unit.TargetUserId != 0 ? UnitOrderId.ReturnFriendly : UnitOrderId.Return;
            // Otherwise the troops order is mapped through GetOrderIdIndex, which can give None
            // for orders it doesn't list.
            if (unit.TroopsPayload != null)
                return GetOrderIdIndex(unit.TroopsPayload.Order);
            if (unit.TradingPayload != null)
                return UnitOrderId.Traiding;
            // Reached when the unit has no trading payload, is not moving back and has no troops
            // payload; callers get a System.Exception.
            throw new System.Exception("MovingUnit: OrderId wasn't defined");
        }

        /// <summary>
        /// Troops in emitter item header
        /// </summary>
        /// <param name="filter">Fliter categories</param>
        /// <returns></returns>
        public static string GetHeaderText(TroopsFilterCategories filter)
        {
            // Unlike GetItemGeneralTitle, the default branch gives every other filter the ally
            // units title, so the result is never an empty key.
            var localazedText = string.Empty;
            switch (filter)
            {
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    localazedText = "forms-emitter-unitsTab-allUnits";
                    break;
                case TroopsFilterCategories.AllyUnitInEmitter:
                    localazedText = "forms-emitter-unitsTab-reinforcementUnit";
                    break;
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    localazedText = "forms-allianceCity-unitsTab-reinforcementUnit";
                    break;
                default:
                    localazedText = "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
                    break;
            }
            return Localizer.Instance.Localize(localazedText);
        }

        /// <summary>
        /// Get Troops order Id by filter category
        /// </summary>
        /// <param name="filter">Filter category</param>
        /// <returns></returns>
        public static TroopsOrderId GetTroopsOrderIdByFilter(TroopsFilterCategories filter)
        {
            // Ally, other-sector and emitter categories map to Reinforcement, and the bunker maps
            // to Bunker. Any other filter, including the alliance city ones, maps to All.
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                case TroopsFilterCategories.ThisUserInOtherSector:
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter: return TroopsOrderId.Reinforcement;
                case TroopsFilterCategories.ThisUserInBunker: return TroopsOrderId.Bunker;
                default: return TroopsOrderId.All;
            }
        }

        /// <summary>
        /// Get unit empty text
        /// </summary>
        /// <param name="filter">Filter category</param>
        /// <param name="isFirstInList">Is frats in list</param>
        public static string GetUnitEmptyText(TroopsFilterCategories filter, bool isFirstInList)
        {
            // For the two ally categories, isFirstInList picks the "no ally units" key for the
            // first item and the new alliance member message otherwise; every other filter shares
            // one empty-list key.
            var text = string.Empty;
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitInEmitter:
                    text = isFirstInList ? "forms-emitter-unitsTab-noAllyUnits" : "forms-emitter-unitsTab-newAllianceMemberMessage";
                    break;
                case TroopsFilterCategories.AllUnitsInEmitter:
                    text = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    text = isFirstInList ? "forms-allianceCity-unitsTab-noAllyUnits" : "forms-allianceCity-unitsTab-newAllianceMemberMessage";
                    break;
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    text = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
                default:
                    text = "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                    break;
            }
            return Localizer.Instance.Localize(text);
        }

        /// <summary>
        /// Get unit owner text
        /// </summary>
        /// <param name="userId">User ID</param>
        public static string GetUnitOwnerText(long userId)
        {
            // Any id other than the current user's counts as alien.
            var text = userId != AppModel.UserId ? "forms-troopsInfo-alienUnit" : "forms-troopsInfo-yoursUnit";
            // The localized word is wrapped in parentheses, giving "(" + text + ")".
            return string.Format("({0})", Localizer.Instance.Localize(text));
        }

        /// <summary>
        /// Get troops order name
        /// </summary>
        /// <param name="orderId">Troops order id</param>
        /// <returns></returns>
        public static UnitOrderId GetOrderIdIndex(TroopsOrderId orderId)
        {
            // Attack and Robbery both map to UnitOrderId.Robbery.
            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                    return UnitOrderId.Robbery;
                case TroopsOrderId.Occupation:
                    return UnitOrderId.Occupation;
                case TroopsOrderId.Reinforcement:
                    return UnitOrderId.Reinforcement;
                case TroopsOrderId.Intelligence:
                    return UnitOrderId.Intelligence;
                case TroopsOrderId.Return:
                    return UnitOrderId.Return;
                case TroopsOrderId.Bunker:
                    return UnitOrderId.Bunker;
            }
            // Orders without a case, such as TroopsOrderId.All, give None.
            return UnitOrderId.None;
        }

        /// <summary>
        /// Get unit direction type
        /// </summary>
        /// <param name="unit">Unit</param>
        public static bool GetUnitDirectionType(Unit unit)
        {
            // True only for a unit that is not moving back and targets another player. A target id
            // of 0 or the current user's own id gives false.
            return unit.StateMovingBack == null && unit.TargetUserId != 0 && unit.TargetUserId != AppModel.UserId;
        }

        /// <summary>
        /// Are player is as unit target?
        /// </summary>
        /// <param name="unit">Unit</param>
        /// <returns></returns>
        public static bool CheckIfCurrentUserIsATarrget(Unit unit)
        {
            // Read as (owner is someone else AND target is the current user) OR (moving back AND
            // target id is 0). A returning unit with no target user therefore also counts as
            // targeting the current player.
            return unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId || (unit.StateMovingBack != null && unit.TargetUserId == 0);
        }

        /// <summary>
        /// Create Ally units list context
        /// </summary>
        /// <param name="user">User context</param>
        /// <param name="units">Units</param>
        /// <param name="filter">Filter category</param>
        /// <param name="loadLocation">Load location action</param>
        /// <param name="needHeader">Need header?</param>
        /// <param name="isGeneralList">Is general list (not show unit's power groups)</param>
        public static IEnumerable<TroopInSectorItemContext> CreateAllyUnitsList(UserReadContext user, List<Unit> units, TroopsFilterCategories filter, System.Action loadLocation = null, bool needHeader = true, bool isGeneralList = true)
        {
            // Select is lazy, so the item contexts are built only when the result is enumerated
            // and rebuilt on each enumeration; an empty list yields no items. With 3 units,
            // needHeader true and isGeneralList false, item 0 is marked first and no item is
            // marked last.
            return units.Select((unit, i) => 
            { var listItem = new TroopInSectorItemContext();
                listItem.Set(user, new TroopInSectorItemContext.Params { IsFirstInList = needHeader && i == 0, CurrnentUnit = unit, Filter = filter, IsLastInList = i == units.Count - 1 && isGeneralList, LoadLocations = loadLocation, ItemUsageType = TroopInSectorItemContext.UsageType.UnitInfo});
                // Only the first item gets the aggregate parameters, computed over the whole units
                // list as foreign troops.
                if (i == 0) listItem.SetGeneralTroopsParameters(user, units, filter, TroopsOwnerType.Foreigh);
                return listItem; });
        }

        /// <summary>
        /// Get emitter general troops category
        /// </summary>
        /// <param name="user">User context</param>
        /// <param name="units">Units</param>
        /// <param name="locationId">Location id</param>
        /// <param name="isLowRang">Is low rang</param>
        /// <param name="filterCategory">Filter category</param>
        private static TroopInSectorItemContext GetEmitterGeneralTroopsCategory(UserReadContext user, List<Unit> units,
            long locationId, bool isLowRang, TroopsFilterCategories filterCategory)
        {
            // TargetId holds the negated location id; CheckUserSquadAmountInEmitter applies
            // Math.Abs to its emitter id, so the sign does not block the location lookup.
            var item = new TroopInSectorItemContext();
            // The summary item is both first and last. isLowRang makes it unclickable and, through
            // GetAllyTroopsInEmitter, limits its troops to the current user's own units.
            item.Set(user, new TroopInSectorItemContext.Params { Filter = filterCategory, TargetId = -locationId, IsFirstInList = true, IsLastInList = true, IsUnclickable = isLowRang, ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo });
            item.SetGeneralTroopsParameters(user, GetAllyTroopsInEmitter(units, isLowRang) , filterCategory, TroopsOwnerType.Foreigh);
            return item;
        }

        /// <summary>
        /// Check if is free unit slot
        /// </summary>
        /// <param name="slotId">Slot ID</param>
        /// <returns></returns>
        public static bool CheckIfIsFreeUnitSlot(int slotId)
        {
            // An id with no static slot entry yields false instead of throwing.
            TowerUnitSlotInfo unitSlot = StaticData.Current.TowerData.GetUnitSlotById(slotId);
            return unitSlot != null && unitSlot.IsPayFree();
        }

        /// <summary>
        /// Get emitter general troops categories
        /// </summary>
        /// <param name="user">User context</param>
        /// <param name="units">Units</param>
        /// <param name="locationId">Location Id</param>
        /// <param name="isLowRang">Is few sectors away</param>
        /// <param name="filterCategory">Filter categories</param>
        /// <returns></returns>
        public static IEnumerable<TroopInSectorItemContext> GetEmitterGeneralTroopsCategories(UserReadContext user, List<Unit> units, long locationId, bool isLowRang, TroopsFilterCategories filterCategory)
        {
            // The single item is built before Repeat is called, so this sequence yields the same
            // instance on every enumeration.
            return Enumerable.Repeat(GetEmitterGeneralTroopsCategory(user, units, locationId, isLowRang, filterCategory), 1);
        }

        /// <summary>
        /// Get command center troops ciallegiant categories
        /// </summary>
        /// <param name="user">User context</param>
        public static IEnumerable<TroopInSectorItemContext> GetCommandCenterTroopsCategories(UserReadContext user)
        {
            // This is an iterator, so nothing runs until the result is enumerated, and each new
            // enumeration queries the filtered troops again. No item is marked first in the list.
            for (var i = 0; i < CommandCenterTroopsCategory.Length; i++)
            {
                var category = (TroopsFilterCategories) CommandCenterTroopsCategory[i];
                var item = new TroopInSectorItemContext();
                var param = new TroopInSectorItemContext.Params { IsFirstInList = false, IsLastInList = i == CommandCenterTroopsCategory.Length - 1, Filter = category, TargetId = AppModel.UserId, ItemUsageType = TroopInSectorItemContext.UsageType.GeneralInfo};
                item.Set(user, param);
                // Default FilterSettings are passed, so no extra narrowing is requested beyond the
                // category itself.
                var troops = TroopsFilterHelper.GetFilteredTroops(user, category, new TroopsFilterHelper.FilterSettings());
                // Only the bunker category is summarised as the player's own troops; every other
                // category is passed as foreign.
                var ownerType = category == TroopsFilterCategories.ThisUserInBunker ? TroopsOwnerType.Own : TroopsOwnerType.Foreigh;
                item.SetGeneralTroopsParameters(user, troops, category, ownerType);
                yield return item;
            }
        }

        /// <summary>
        /// Get ally units
        /// </summary>
        /// <param name="units">Units</param>
        public static List<Unit> GetAllyUnits(IEnumerable<Unit> units)
        {
            // Null input gives null. An ally unit sits in its target sector, belongs to another
            // user and carries troops; the result is sorted by UnitId so the list order stays
            // stable.
            return units == null ? null : units.Where(unit => unit.StateInTargetSector != null && unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null && unit.TroopsPayload.Troops != null).OrderBy(unit => unit.UnitId).ToList();
        }

        /// <summary>
        /// Get yours ally units
        /// </summary>
        /// <param name="units">Units</param>
        public static List<Unit> GetYoursAllyUnits(IEnumerable<Unit> units)
        {
            // Unlike GetAllyUnits, this keeps the current user's units in a target sector without
            // checking the payload, and it does not sort them.
            return units == null ? null : units.Where(unit => unit.StateInTargetSector != null && unit.OwnerUserId == AppModel.UserId).ToList();
        }

        /// <summary>
        /// Create Troop in sector empty item
        /// </summary>
        /// <param name="user">User conrtext</param>
        /// <param name="isFirst">Is item first?</param>
        /// <param name="filter">Filter</param>
        public static TroopInSectorItemContext CreateEmptyTroopInSectorItem(UserReadContext user, bool isFirst, TroopsFilterCategories filter)
        {
            // The empty item is always last and unclickable; isFirst picks EmptyTroops for a list
            // with no earlier items and EmptyAlliesTroops otherwise.
            return ContextUtils.Make<TroopInSectorItemContext, TroopInSectorItemContext.Params>(user, new TroopInSectorItemContext.Params { IsFirstInList = isFirst, Filter = filter, IsLastInList = true, IsUnclickable = true, ItemUsageType = isFirst ? TroopInSectorItemContext.UsageType.EmptyTroops : TroopInSectorItemContext.UsageType.EmptyAlliesTroops });
        }

        /// <summary>
        /// With onlyThisUser false, every unit in a target sector is kept. The filter is lazy and
        /// passes a null list through as null.
        /// </summary>
        private static IEnumerable<Unit> GetAllyTroopsInEmitter(List<Unit> units, bool onlyThisUser)
        {
            return units == null ? null : units.Where(unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId));
        }

        /// <summary>
        /// Check user squad amount in emitter
        /// </summary>
        /// <param name="user">User context</param>
        /// <param name="emitterId">Emitter ID</param>
        public static bool CheckUserSquadAmountInEmitter(UserReadContext user, long emitterId)
        {
            // Reads the already cached locations only; no fresh load is made here.
            var locations = user.Locations.CachedLocations;
            // Only locations with TowerData qualify, and Math.Abs lets the negative ids used as
            // emitter item TargetId match too.
            var emitter = locations.FirstOrDefault(l => l.GameData.TowerData != null && l.Id == System.Math.Abs(emitterId));
            // An emitter missing from the cache is treated as having no squad of the user.
            if (emitter == null) return false;
            // Counts only the current user's own troops in the emitter; any non-zero amount gives
            // true.
            var amount = LocationsHelper.GetAllyTroopsInEmitterAmount(emitter, true);
            return amount != 0;
        }

        /// <summary>
        /// Get item usage type for tower unit slot
        /// </summary>
        public static TroopInSectorItemContext.UsageType GetItemUsageType(TowerUnitSlot slot, Location location, bool oneofThreeLowRanks, bool unitInOtherSlot)
        {
            // The checks go in order: no slot, occupied slot, free slot, then paid slot not yet
            // bought; anything else falls back to GeneralInfo.
            if (slot == null) return TroopInSectorItemContext.UsageType.GeneralInfo;
            // An occupied slot is shown unlocked when the player is not in one of the three low
            // ranks, or when the slot holds the player's own unit.
            if (slot.UserId != null) return !oneofThreeLowRanks || slot.UserId.Value == AppModel.UserId ? TroopInSectorItemContext.UsageType.UnitInfo : TroopInSectorItemContext.UsageType.LockedUnitInfo;
            // A free slot is offered only when the player has no unit in another slot and is not
            // low rank; otherwise it is shown locked.
            if (slot.IsFree()) return !unitInOtherSlot && !oneofThreeLowRanks ? TroopInSectorItemContext.UsageType.FreeSlot : TroopInSectorItemContext.UsageType.LockedFreeSlot;
            var info = StaticData.Current.TowerData.GetUnitSlotById(slot.SlotId);
            // A slot id without static info cannot be priced, so it is shown as general info.
            if (info == null) return TroopInSectorItemContext.UsageType.GeneralInfo;
            // If another slot not yet bought is cheaper in gold, the item points to it; for
            // example, at price 100 with another unbought slot at 50 the result is CheaperSlot,
            // otherwise BuySlot.
            if (info.IsPaid() && !slot.Bought) return GetChiperNotBoughtSlot(location, info.Price) != null ? TroopInSectorItemContext.UsageType.CheaperSlot : TroopInSectorItemContext.UsageType.BuySlot;
            return TroopInSectorItemContext.UsageType.GeneralInfo;
        }

        /// <summary>
        /// Get not bought paid slot that is cheaper than given price
        /// </summary>
        private static TowerUnitSlot GetChiperNotBoughtSlot(Location location, Resources resources)
        {
            // A null location or price means no cheaper slot is reported.
            if (location == null || resources == null) return null;
            return location.GameData.TowerData.UnitSlots.FirstOrDefault(s =>
            {
                var slotInfo = StaticData.Current.TowerData.GetUnitSlotById(s.SlotId);
                // Only GoldMoney is compared, with strict less-than, so the slot being priced
                // never matches itself. A slot whose static info is missing also matches.
                return slotInfo == null || (slotInfo.IsPaid() && !s.Bought && slotInfo.Price.GoldMoney < resources.GoldMoney);
            });
        }

        /// <summary>
        /// Unit states
        /// </summary>
        public enum UnitState
        {
            /// <summary>
            /// GetUnitState returns these values; its check order, not the order of this enum,
            /// decides the result.
            /// </summary>
            StateMovingForward,
            StateMovingBack,
            UnitStateInSector,
            UnitStatePendingArrival,
            UnitStatePendingDepartureBack,
            UnitStateCanceling,
            UnitStateCancelationFailed
        }

        /// <summary>
        /// Own troops filter categories
        /// </summary>
        private static readonly TroopsFilterCategories[] OwnTroopsFilers =
            {
               TroopsFilterCategories.ThisUserAll, 
               TroopsFilterCategories.ThisUserInBunker, 
               TroopsFilterCategories.ThisUserInOtherSector 
            };
    }
}
