/*
 * Maps moving units, troop orders, filter categories and troop groups to localization keys for the
 * troop and command-center texts. The methods built on TroopsOrderId, categories and groups return
 * the raw key and leave localizing to the caller. The methods built on UnitOrderId, and the
 * trading text, pass the key through Localizer.Instance.Localize. A non-null StateMovingBack is
 * read as a unit heading back, and a TradingPayload marks a caravan. Ownership is judged against
 * AppModel.UserId. Unmapped values mostly give an empty string, while GetMovingUnitTargetTitle
 * throws for target types it does not handle.
 */
using System;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;

using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Raids;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Misc;
namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Класс локализации текстов экранов юнитов
    /// </summary>
    public static class TroopsLocalizationHelper
    {
        /// <summary>
        /// Caravans are checked first, so their order is never read. A returning unit whose
        /// TargetUserId is 0 is titled as a reinforcement. An outbound troop unit takes its payload
        /// order title, which needs TroopsPayload, and other returning units take the return key.
        /// </summary>
        public static string GetMovingUnitOrderIdTitle(Unit unit)
        {
            if (unit.TradingPayload != null)
                return unit.StateMovingBack == null ? "forms-commandCenter-movingUnits-caravan" : "forms-commandCenter-movingUnits-caravanReturns";

            if (unit.StateMovingBack != null && unit.TargetUserId == 0)
            {
                return GetOrderIdTitle(TroopsOrderId.Reinforcement);
            }

            return unit.StateMovingBack == null ? GetOrderIdTitle(unit.TroopsPayload.Order) : "forms-common-troopsOrderIdReturn";
        }

        /// <summary>
        /// Orders without a case here, such as All or Attack, give an empty string.
        /// </summary>
        public static string GetOrderIdTitle(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Reinforcement: return "forms-common-troopsOrderIdReinforcement";
                case TroopsOrderId.Robbery: return "forms-common-troopsOrderIdRobbery";
                case TroopsOrderId.Intelligence: return "forms-common-troopsOrderIdIntelligence";
                case TroopsOrderId.Bunker: return "forms-common-troopsOrderIdBunker";
                case TroopsOrderId.Return: return "forms-common-troopsOrderIdReturn";
                case TroopsOrderId.Occupation: return "forms-common-troopsOrderIdOccupation";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A null filter and any category without its own case share the generic no-troops key.
        /// </summary>
        public static string GetEmptyListText(TroopsFilterCategories? filter)
        {
            if (filter == null)
                return "forms-commandCenter-NoTroops";

            if (filter != null)
            {
                switch (filter.Value)
                {
                    case TroopsFilterCategories.ThisUserInBunker: return "forms-bunker-empty";
                    case TroopsFilterCategories.ThisUserAll: return "forms-troopsInfo-thisUserAllTroops-empty";
                    case TroopsFilterCategories.AllFriendly: return "forms-troopsInfo-allFriendlyTroopsInSector-empty";
                    case TroopsFilterCategories.AllyUnitsAll: return "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";
                }
            }
            return "forms-commandCenter-NoTroops";
        }

        /// <summary>
        /// For UserOrLocation, a non-negative TargetUserId means a user and a negative one means a
        /// location. A location is then titled as emitter or other location by isEmitter, and to or
        /// from by StateMovingBack.
        /// </summary>
        public static string GetMovingUnitTargetTitle(bool isCurrentUser, Unit unit, bool isEmitter)
        {
            switch (unit.TargetTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                {
                    if (unit.TargetUserId >= 0)
                    {
                        // A caravan reads "from user" when it is returning or belongs to someone
                        // else, and "to user" only for the current user's outbound caravan.
                        if (unit.TradingPayload != null)
                            return unit.StateMovingBack != null || unit.OwnerUserId != AppModel.UserId ? "forms-commandCenter-movingUnitsUnitFromUser" : "forms-commandCenter-movingUnits-caravanToUser";

                        // Any non-caravan unit aimed at a user must carry a troop payload.
                        if (unit.TroopsPayload == null)
                            throw new Exception("MovingUnit: underfined unit aim");

                        // A foreign unit heading to the current user gets its own key before order
                        // checks.
                        if (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId)
                            return "forms-commandCenter-movingUnitsUnitToCurrentUser";

                        // A Return order or a returning state picks a "from" key: from bunker when
                        // isCurrentUser, else from user. Otherwise the Bunker order picks "to
                        // bunker" and anything else "to user".
                        return (unit.TroopsPayload.Order == TroopsOrderId.Return || unit.StateMovingBack != null)
                            ? (isCurrentUser ? "forms-commandCenter-movingUnitsUnitFromBunker" : "forms-commandCenter-movingUnitsUnitFromUser")
                            : unit.TroopsPayload.Order == TroopsOrderId.Bunker
                                ? "forms-commandCenter-movingUnitsUnitToBunker"
                                : "forms-commandCenter-movingUnitsUnitToUser";
                    }
                    if (isEmitter)
                        return unit.StateMovingBack == null ? "forms-commandCenter-movingUnitsUnitToEmitter" : "forms-commandCenter-movingUnitsUnitFromEmitter";
                    
                    return unit.StateMovingBack == null ? "forms-commandCenter-movingUnitsUnitToLocation" : "forms-commandCenter-movingUnitsUnitFromLocation";
                }

                case MapObjectTypeId.RaidLocation:
                    return unit.StateMovingBack == null ? "forms-commandCenter-movingUnitsUnitToRaidLocation" : "forms-commandCenter-movingUnitsUnitFromRaidLocation";

                // Target types other than UserOrLocation and RaidLocation stop with an exception,
                // so new types need a case here.
                default:
                    throw new Exception("Underfined MapObjectType");
            }
        }

        /// <summary>
        /// Most sector categories share one branch, where isEmitter takes priority. Without it, a
        /// negative targetId, which marks a location, picks the location title, and any other value
        /// picks the friendly-in-sector title.
        /// </summary>
        public static string GetTroopsInfoTitle(TroopsFilterCategories filter, Unit unit, long? targetId = null, bool isEmitter = false)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllFriendly:
                case TroopsFilterCategories.ThisUserAll:
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                case TroopsFilterCategories.ThisUserInOtherSector:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    if (isEmitter)
                        return "forms-emitter-unitsTab-reinforcementUnit";

                    return targetId != null && targetId.HasValue && targetId.Value < 0 ? "forms-troopsInfo-title-troopsInLocation" : "forms-commandCenter-inSectorFriendlyTroops";
                case TroopsFilterCategories.AllUnitsInEmitter: return "forms-troopsInfo-troopsInEmitter";
                case TroopsFilterCategories.ThisUserInBunker: return "forms-commandCenter-inSectorTroopsInBunker";
                // Moving needs the unit to build a title. Without one it falls through to the
                // empty string, as do unlisted categories.
                case TroopsFilterCategories.Moving:
                    if (unit != null)
                        return GetMovingUnitOrderIdTitle(unit);
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// The keys must match the localization table entries exactly as written.
        /// </summary>
        public static string GetTroopsGroupIdTitle(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry: return "forms-common-troopsGroupIdInfantry";
                case TroopsGroupId.Armoured: return "forms-common-troopsOrderIdArmoured";
                case TroopsGroupId.Artillery: return "forms-common-troopsOrderIdArtillery";
                case TroopsGroupId.Aerospace: return "forms-common-troopsOrderIdAerospace";
                case TroopsGroupId.Robots: return "forms-common-troopsOrderIdRobots";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Robbery and Occupation share the raid key. Unlisted orders leave the path empty, and the
        /// check below then returns an empty string without calling Localize.
        /// </summary>
        public static string GetAllianceCityOrderIdTitle(UnitOrderId unitOrderId)
        {
            var strLocalPath = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    strLocalPath = "forms-commandCenter-movingUnitsReinforcementsToAllianceCity";
                    break;
                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    strLocalPath = "forms-commandCenter-movingUnitsRaidToAllianceCity";
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = "forms-commandCenter-movingUnitsEspionageToAllianceCity";
                    break;
                case UnitOrderId.Return:
                    strLocalPath = "forms-commandCenter-movingUnitsRecallFromAllianceCity";
                    break;
            }
            return strLocalPath != string.Empty ? Localizer.Instance.Localize(strLocalPath) : string.Empty;
        }

        /// <summary>
        /// Follows the same mapping as the alliance-city method but with emitter keys, and it is
        /// also localized before returning.
        /// </summary>
        public static string GetEmmiterLocationOrderIdTitle(UnitOrderId unitOrderId)
        {
            var strLocalPath = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    strLocalPath = "forms-commandCenter-movingUnitsReinforcementsToEmitter";
                    break;
                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    strLocalPath = "forms-commandCenter-movingUnitsRaidToEmitter";
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = "forms-commandCenter-movingUnitsEspionageToEmitter";
                    break;
                case UnitOrderId.Return:
                    strLocalPath = "forms-commandCenter-movingUnitsRecallFromEmitter";
                    break;
            }
            return strLocalPath != string.Empty ? Localizer.Instance.Localize(strLocalPath) : string.Empty;
        }

        /// <summary>
        /// isDynamicMine picks the dynamic-mine variant for each order.
        /// </summary>
        public static string GetMineLocationOrderIdTitle(UnitOrderId unitOrderId, bool isDynamicMine, TroopsOrderId order)
        {
            string strLocalPath;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    strLocalPath = isDynamicMine ? "forms-commandCenter-movingUnitsReinforcementsToDeposit-dynamicMine" : "forms-commandCenter-movingUnitsReinforcementsToDeposit";
                    break;
                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    // An Attack order takes the attack key even when isDynamicMine is false, ahead
                    // of the dynamic-mine check.
                    strLocalPath = order == TroopsOrderId.Attack ? "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine-attack" 
                                    : (isDynamicMine ? "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine" : "forms-commandCenter-movingUnitsRaidToDeposit");
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = isDynamicMine ? "forms-commandCenter-movingUnitsEspionageToDeposit-dynamicMine" : "forms-commandCenter-movingUnitsEspionageToDeposit";
                    break;
                case UnitOrderId.Return:
                    strLocalPath = isDynamicMine ? "forms-commandCenter-movingUnitsRecallFromDeposit-dynamicMine" : "forms-commandCenter-movingUnitsRecallFromDeposit";
                    break;
                // Returning here means strLocalPath is always assigned before Localize runs.
                default:
                    return string.Empty;
            }
            return Localizer.Instance.Localize(strLocalPath);
        }

        /// <summary>
        /// Robbery and Occupation share one raid key, and unlisted orders return an empty string
        /// without localizing.
        /// </summary>
        public static string GetRaidLocationOrderIdTitle(UnitOrderId unitOrderId)
        {
            var strLocalPath = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    strLocalPath = "forms-commandCenter-movingUnitsReinforcementsToLocation";
                    break;
                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    strLocalPath = "forms-commandCenter-movingUnitsRaidToLocation";
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = "forms-commandCenter-movingUnitsEspionageToDeposit";
                    break;
                case UnitOrderId.Return:
                    strLocalPath = "forms-commandCenter-movingUnitsRecallFromLocation";
                    break;
            }
            return strLocalPath != string.Empty? Localizer.Instance.Localize(strLocalPath): string.Empty;
        }

        /// <summary>
        /// Gives an empty string for a missing unit or a non-caravan.
        /// </summary>
        public static string GetTradingUnitInfoText(UserReadContext user, Unit unit, bool isCurrUserOwner)
        {
            if (unit == null || unit.TradingPayload == null)
                return string.Empty;

            // A returning caravan gets the returning text whoever owns it.
            if (unit.StateMovingBack != null)
                return Localizer.Instance.Localize("forms-commandCenter-movingCaravansReturning-from");

            // For an outbound caravan, the owner sees "to" and anyone else sees "from".
            var resPath = isCurrUserOwner ? "forms-commandCenter-movingCaravans-to" : "forms-commandCenter-movingCaravans-from";
            return Localizer.Instance.Localize(resPath);
        }

        /// <summary>
        /// isCurrentUserTarget picks between "from user" and "to user" keys for reinforcement and
        /// raids. isCurrentUserOwner matters only for the return orders, and Intelligence and
        /// Bunker have one key each.
        /// </summary>
        public static string GetUserOrderIdTitle(UnitOrderId unitOrderId, bool isCurrentUserOwner, bool isCurrentUserTarget)
        {
            var strLocalPath = string.Empty;
            switch (unitOrderId)
            {
                case UnitOrderId.Reinforcement:
                    strLocalPath = isCurrentUserTarget ? "forms-commandCenter-movingUnitsReinforcementsFromUser" : "forms-commandCenter-movingUnitsReinforcementsToUser";
                    break;
                case UnitOrderId.Robbery:
                case UnitOrderId.Occupation:
                    strLocalPath = isCurrentUserTarget ? "forms-commandCenter-movingUnitsRaidFromUser" : "forms-commandCenter-movingUnitsRaidToUser";
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = "forms-commandCenter-movingUnitsEspionageToUser";
                    break;
                case UnitOrderId.Bunker:
                    strLocalPath = "forms-commandCenter-movingUnitsToBunker";
                    break;
                // Both return orders share a three-way choice: owner and target gives "from
                // bunker", target only gives "raid from user", and anything else gives "recall".
                case UnitOrderId.ReturnFriendly:
                case UnitOrderId.Return:
                    if (isCurrentUserOwner && isCurrentUserTarget) //возвращение своих войск из бункера
                        strLocalPath = "forms-commandCenter-movingUnitsFromBunker";
                    else if (!isCurrentUserOwner && isCurrentUserTarget) //ограбление игрока
                        strLocalPath = "forms-commandCenter-movingUnitsRaidFromUser";
                    else
                        strLocalPath =  "forms-commandCenter-movingUnitsRecallFromUser";
                    break;
            }
            return strLocalPath != string.Empty ? Localizer.Instance.Localize(strLocalPath) : string.Empty;
        }
    }

}
