/*
 * Answers display questions for the troops info forms from a filter category, an owner or a target
 * id. It decides which controls are visible or editable, which localized owner or empty-list text
 * to show, whether a troop set holds only robots, and where a noted object sits on the map. The
 * current user is found by comparing with AppModel.UserId, and every method is static and
 * stateless.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;
using Assets.Model.Common.Localization;

using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
namespace Assets.Model.Common.Misc
{
    public static class TroopsInfoHelper
    {
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true in three cases. The first is a
        /// category other than the default, ThisUserAll or Moving, with a non-zero owner equal to
        /// the current user. The second is AllUnitsInEmitter with any owner, even null. The third
        /// is AllyUnit with a known non-zero owner, e.g. AllyUnit with owner 42 gives true even
        /// when the current user is someone else.
        /// </summary>
        public static bool CheckIfUnitCompoundCanBeChanged(TroopsFilterCategories filterCategory, long? unitOwnerId)
        {
            return filterCategory != default(TroopsFilterCategories)
                   && filterCategory != TroopsFilterCategories.ThisUserAll
                   && filterCategory != TroopsFilterCategories.Moving
                   && unitOwnerId != null
                   && unitOwnerId != 0
                   && unitOwnerId == AppModel.UserId
                   || filterCategory == TroopsFilterCategories.AllUnitsInEmitter
                   || filterCategory == TroopsFilterCategories.AllyUnit
                   && unitOwnerId != null
                   && (unitOwnerId != 0 || unitOwnerId == null);
        }

        /// <summary>
        /// The button shows for the bunker category, or for any category whose target id is
        /// negative. A null target hides it outside the bunker.
        /// </summary>
        public static bool GetSendButtonVisibility(TroopsFilterCategories filterCategory, long? unitTargetId)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker || unitTargetId != null && unitTargetId.Value < 0;
        }

        public static bool CheckTroopsFilterEqualityToBunker(TroopsFilterCategories filterCategory, TroopsOrderId orderId)
        {
            return orderId == TroopsOrderId.Bunker || filterCategory == TroopsFilterCategories.ThisUserInBunker;
        }

        /// <summary>
        /// Returns false only when the category is ThisUserInBunker and the current user has no
        /// troops in the bunker in this sector. The unit count is fetched for other categories too,
        /// where it does not change the result.
        /// </summary>
        public static bool CheckIfBunkerIsEmpty(UserReadContext user, TroopsFilterCategories filterCategory)
        {
            var count = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker).Count;
            return filterCategory != TroopsFilterCategories.ThisUserInBunker || count != 0;
        }

        public static bool GetTroopsInfoHeaderVisibility(TroopsFilterCategories filterCategory)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker ||
                   filterCategory == TroopsFilterCategories.AllyUnit ||
                   filterCategory == TroopsFilterCategories.AllyUnitInEmitter ||
                   filterCategory == TroopsFilterCategories.ThisUserInOtherSector ||
                   filterCategory == TroopsFilterCategories.Moving;
        }

        /// <summary>
        /// A null id gives an empty string. A known id gives the localized yours or alien label in
        /// parentheses, and the yours label is used only for AppModel.UserId.
        /// </summary>
        public static string SetOwnerText(long? userId)
        {
            if (!userId.HasValue)
            {
                return string.Empty;
            }

            var localizedStringKey = userId == AppModel.UserId && userId != null ? "forms-troopsInfo-yoursUnit" : "forms-troopsInfo-alienUnit";
            return string.Format("({0})", Localizer.Instance.Localize(localizedStringKey));
        }

        /// <summary>
        /// The checks run in order, so an empty total wins over anything in looses. Both null gives
        /// no data, an empty total gives no army or no intelligence, and empty losses with a null
        /// total gives no losses. Every other mix, e.g. a non-empty total, falls through to
        /// NoTroops.
        /// </summary>
        public static string GetBattleResultEmptyText(Troops total, Troops looses, bool isIntelligence)
        {
            if (total == null && looses == null)
            {
                return Localizer.Instance.Localize("forms-commandCenter-no_army_data");
            }

            if (total != null && total.IsEmpty)
            {
                return Localizer.Instance.Localize(isIntelligence ? "forms-commandCenter-no_intelligence" : "forms-commandCenter-no_army");
            }

            if (looses != null && looses.IsEmpty && total == null)
            {
                return Localizer.Instance.Localize("forms-commandCenter-no_losses");
            }

            return Localizer.Instance.Localize("forms-commandCenter-NoTroops");
        }

        public static string GetTroopslistEmptyText(TroopsUsageType troopsUsageType, TroopsFilterCategories? filter, bool isIntelligence)
        {
            if (troopsUsageType != TroopsUsageType.Selectable || filter == null)
            {
                return TroopsLocalizationHelper.GetEmptyListText(filter);
            }

            // Selectable lists with a filter get a raw key, chosen by whether the filter is the
            // bunker and by isIntelligence. Unlike GetBunkerTroopslistEmptyText, this branch does
            // not pass the key through Localizer.
            return filter.Value != TroopsFilterCategories.ThisUserInBunker 
                ? (isIntelligence ? "forms-commandCenter-no_intelligence" : "forms-troopsSending-empty") 
                : (isIntelligence ? "forms-troopsSending-noIntelligenceTroopsInBunkerToSend" : "forms-troopsSending-noTroopsInBunkerToSend");
        }

        public static string GetBunkerTroopslistEmptyText(bool isIntelligence)
        {
            return isIntelligence ? Localizer.Instance.Localize("forms-troopsSending-noIntelligenceTroopsInBunkerToSend") : Localizer.Instance.Localize("forms-troopsSending-noTroopsInBunkerToSend");
        }

        /// <summary>
        /// A null or empty set counts as not only robots. Otherwise any troop type outside the
        /// Robots group gives false, while non-troop types are ignored, so a set holding only
        /// non-troop types returns true.
        /// </summary>
        public static bool CheckTroopsIsOnlyRobots(Troops troops)
        {
            if (troops == null || troops.IsEmpty)
            {
                return false;
            }

            foreach (var type in troops.CountByType.Keys)
            {
                var sot = StaticData.GetObjectType(type);
                if (sot.IsTroop && sot.TroopsInfo.GroupId != TroopsGroupId.Robots)
                {
                    return false;
                }
            }

            return true;
        }

        public static TroopsKindIdContext.Params GetTroopKindIdParams(Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId kindId, TroopsGroupIdContext.Params data, TroopMutationType troopMutationType)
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

        public static MapPos GetMapPos(UserReadContext user, MapObjectTypeId mapObjTypeId, long id)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    // Negative ids address location notes keyed by the absolute id, e.g. -17 reads
                    // LocationNotes[17], while non-negative ids read user notes. A null entry, or
                    // any type other than the two handled, gives null.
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
