/*
 * Decides, for the troops-info form, which controls show and whether a unit's composition may
 * change, from the filter category, the unit's owner and target ids and the bunker contents. It
 * also picks the empty-list and battle-result messages, builds an owner label, tests for
 * robots-only armies, packs kind parameters and finds map positions of noted objects. Most of
 * these are pure functions of their arguments plus AppModel.UserId. The bunker check, the robots
 * check and the map lookup also read the user's units, static data, notes or raids. A negative id
 * stands for a location in both the send-button rule and the map lookup.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.Model.Base.Common.Misc
{
    public static class TroopsInfoHelper
    {
        /// <summary>
        /// Returns true when the unit belongs to the current user (owner id set, non-zero and equal
        /// to AppModel.UserId) and the category is not All, ThisUserAll or Moving.
        /// AllUnitsInEmitter always returns true, and AllyUnit returns true for any non-null,
        /// non-zero owner, even another user. Example: AllyUnit with owner 42 and user 7 gives
        /// true, while Moving with owner 7 gives false.
        /// </summary>
        public static bool CheckIfUnitCompoundCanBeChanged(TroopsFilterCategories filterCategory, long? unitOwnerId)
        {
            return !(filterCategory == TroopsFilterCategories.All 
                     || filterCategory == TroopsFilterCategories.ThisUserAll 
                     || filterCategory == TroopsFilterCategories.Moving 
                     || unitOwnerId == null 
                     || unitOwnerId == 0 
                     || unitOwnerId != AppModel.UserId)
                   || filterCategory == TroopsFilterCategories.AllUnitsInEmitter
                   || filterCategory == TroopsFilterCategories.AllyUnit && unitOwnerId != null && unitOwnerId != 0;
        }

        /// <summary>
        /// Visible in the bunker category, or for a unit whose target id is negative (a location).
        /// A null target hides the button outside the bunker category.
        /// </summary>
        public static bool GetSendButtonVisibility(TroopsFilterCategories filterCategory, long? unitTargetId)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker || unitTargetId != null && unitTargetId < 0;
        }

        /// <summary>
        /// True when either the order or the filter category refers to the bunker.
        /// </summary>
        public static bool CheckTroopsFilterEqualityToBunker(TroopsFilterCategories filterCategory, TroopsOrderId orderId)
        {
            return orderId == TroopsOrderId.Bunker || filterCategory == TroopsFilterCategories.ThisUserInBunker;
        }

        /// <summary>
        /// Returns true unless the category is ThisUserInBunker and the user has no troops in the
        /// bunker in this sector. The unit count is queried for every category, even when the
        /// category alone settles the result.
        /// </summary>
        public static bool CheckIfBunkerIsEmpty(UserReadContext user, TroopsFilterCategories filterCategory)
        {
            var troopsInBunker = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector,
                UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker).Count;
            
            return filterCategory != TroopsFilterCategories.ThisUserInBunker || troopsInBunker != 0;
        }

        public static bool GetTroopsInfoHeaderVisibility(TroopsFilterCategories filterCategory)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker
                   || filterCategory == TroopsFilterCategories.AllyUnit
                   || filterCategory == TroopsFilterCategories.AllyUnitInEmitter
                   || filterCategory == TroopsFilterCategories.ThisUserInOtherSector
                   || filterCategory == TroopsFilterCategories.Moving;
        }

        /// <summary>
        /// A null owner gives an empty string. Otherwise the result is the localized label for the
        /// user's own or another user's unit, chosen by comparing with AppModel.UserId and wrapped
        /// in parentheses.
        /// </summary>
        public static string SetOwnerText(long? userId)
        {
            if (userId == null)
                return string.Empty;

            var key = userId == AppModel.UserId
                ? "forms-troopsInfo-yoursUnit"
                : "forms-troopsInfo-alienUnit";

            return string.Format("({0})", Localizer.Instance.Localize(key));
        }

        /// <summary>
        /// The checks run in order. Both values null gives the no-data text, and an empty total
        /// gives the no-intelligence or no-army text whatever the losses are. Empty losses with no
        /// total gives the no-losses text, and every other case, such as a non-empty total, falls
        /// through to the generic NoTroops text.
        /// </summary>
        public static string GetBattleResultEmptyText(Troops total, Troops looses, bool isIntelligence)
        {
            if (total == null && looses == null)
                return Localizer.Instance.Localize("forms-commandCenter-no_army_data");

            if (total != null && total.IsEmpty)
                return Localizer.Instance.Localize(isIntelligence
                    ? "forms-commandCenter-no_intelligence"
                    : "forms-commandCenter-no_army");

            if (looses != null && looses.IsEmpty && total == null)
                return Localizer.Instance.Localize("forms-commandCenter-no_losses");

            return Localizer.Instance.Localize("forms-commandCenter-NoTroops");
        }

        /// <summary>
        /// Non-selectable lists, or a null filter, defer to TroopsLocalizationHelper. For
        /// selectable lists the text depends on whether the filter is the bunker and on
        /// isIntelligence, and these branches return the key strings as they are.
        /// </summary>
        public static string GetTroopslistEmptyText(TroopsUsageType troopsUsageType, TroopsFilterCategories? filter, bool isIntelligence)
        {
            if (troopsUsageType != TroopsUsageType.Selectable || filter == null)
                return TroopsLocalizationHelper.GetEmptyListText(filter);

            if (filter.Value != TroopsFilterCategories.ThisUserInBunker)
                return isIntelligence ? "forms-commandCenter-no_intelligence" : "forms-troopsSending-empty";

            return isIntelligence ? "forms-troopsSending-noIntelligenceTroopsInBunkerToSend" : "forms-troopsSending-noTroopsInBunkerToSend";
        }

        public static string GetBunkerTroopslistEmptyText(bool isIntelligence)
        {
            return isIntelligence ? 
                Localizer.Instance.Localize("forms-troopsSending-noIntelligenceTroopsInBunkerToSend") 
                : Localizer.Instance.Localize("forms-troopsSending-noTroopsInBunkerToSend");
        }

        /// <summary>
        /// Null or empty troops give false. Otherwise each type id is looked up in static data, and
        /// any troop outside the Robots group returns false. Types that are not troops are skipped,
        /// so a set holding only non-troop types still returns true.
        /// </summary>
        public static bool CheckTroopsIsOnlyRobots(Troops troops)
        {
            if (troops == null || troops.IsEmpty)
                return false;
            foreach (var type in troops.CountByType.Keys)
            {
                var item = StaticData.GetObjectType(type);
                if (item.IsTroop && item.TroopsInfo.GroupId != TroopsGroupId.Robots)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the usage type, owner type and bunker troops from the group parameters, then adds
        /// the given troops, kind and mutation type.
        /// </summary>
        public static TroopsKindIdContext.Params GetTroopKindIdParams(Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId kindId,
            TroopsGroupIdContext.Params data, TroopMutationType troopMutationType)
        {
            return new TroopsKindIdContext.Params
            {
                Troops = troops,
                KindId = kindId,
                TroopsUsageType = data.TroopsUsageType,
                TroopsOwnerType = data.TroopsOwnerType,
                TroopMutationType = troopMutationType,
                BunkerTroops = data.BunkerTroops
            };
        }
        
        /// <summary>
        /// For UserOrLocation, a negative id names a location note looked up by its absolute value,
        /// and a non-negative id names a user note. RaidLocation reads the user's raids. A missing
        /// note or raid, or any other object type, gives null.
        /// </summary>
        public static MapPos GetMapPos(UserReadContext user, MapObjectTypeId mapObjTypeId, long id)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (id < 0)
                    {
                        var note = AppModel.LocationNotes[Math.Abs(id)];
                        return note != null ? note.MapPos : null;
                    }
                    else
                    {
                        UserNote note = AppModel.UserNotes[id];
                        return note == null ? null : note.MapPos;
                    }
                case MapObjectTypeId.RaidLocation:
                    RaidLocation loc = user.Raids[id];
                    return loc == null ? null : loc.MapPos;
                default:
                    return null;
            }
        }
    }
}
