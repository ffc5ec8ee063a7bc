using System;
using System.Linq;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Troops
{
    /// <summary>
    /// Класс локализации текстов экранов юнитов
    /// </summary>
    public static class TroopsLocalizationHelper
    {
        /// <summary>
        /// A unit with no TradingPayload must have a TroopsPayload unless it is returning with
        /// TargetUserId 0.
        /// </summary>
        public static string GetMovingUnitOrderIdTitle(Unit unit)
        {
            if (unit.TradingPayload != null)
                return unit.StateMovingBack == null ? "forms-commandCenter-movingUnits-caravan" : "forms-commandCenter-movingUnits-caravanReturns";

            // A returning unit with target 0 is shown as reinforcement rather than a return.
            if (unit.StateMovingBack != null && unit.TargetUserId == 0)
            {
                return GetOrderIdTitle(TroopsOrderId.Reinforcement);
            }

            return unit.StateMovingBack == null ? GetOrderIdTitle(unit.TroopsPayload.Order) : "forms-common-troopsOrderIdReturn";
        }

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
                    // An order with no key here, such as All, gives an empty string.
                    return string.Empty;
            }
        }

        public static string GetEmptyListText(TroopsFilterCategories? filter)
        {
            if (filter == null)
                return "forms-commandCenter-NoTroops";

            // This check is always true at this point, because null was handled above.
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
            // Categories without their own text fall back to the generic empty text.
            return "forms-commandCenter-NoTroops";
        }

        /// <summary>
        /// Throws for any target type other than UserOrLocation and RaidLocation. It also throws
        /// for a non-trading unit that targets a user and has no TroopsPayload.
        /// </summary>
        public static string GetMovingUnitTargetTitle(bool isCurrentUser, Unit unit, bool isEmitter)
        {
            switch (unit.TargetTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                {
                    // A negative TargetUserId means a location or emitter, not a user.
                    if (unit.TargetUserId >= 0)
                    {
                        if (unit.TradingPayload != null)
                            return unit.StateMovingBack != null || unit.OwnerUserId != AppModel.UserId ? "forms-commandCenter-movingUnitsUnitFromUser" : "forms-commandCenter-movingUnits-caravanToUser";

                        if (unit.TroopsPayload == null)
                            throw new Exception("MovingUnit: underfined unit aim");

                        if (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId)
                            return "forms-commandCenter-movingUnitsUnitToCurrentUser";

                        // Being a return takes priority over a bunker order.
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

                default:
                    throw new Exception("Underfined MapObjectType");
            }
        }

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

                    // A negative targetId marks a location. The null test is the same as HasValue.
                    return targetId != null && targetId.HasValue && targetId.Value < 0 ? "forms-troopsInfo-title-troopsInLocation" : "forms-commandCenter-inSectorFriendlyTroops";
                case TroopsFilterCategories.AllUnitsInEmitter: return "forms-troopsInfo-troopsInEmitter";
                case TroopsFilterCategories.ThisUserInBunker: return "forms-commandCenter-inSectorTroopsInBunker";
                case TroopsFilterCategories.Moving:
                    if (unit != null)
                        return GetMovingUnitOrderIdTitle(unit);
                    // The Moving category without a unit falls through to an empty string.
                    break;
            }
            return string.Empty;
        }

        public static string GetTroopsGroupIdTitle(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry: return "forms-common-troopsGroupIdInfantry";
                // These four keys use the troopsOrderId prefix, unlike Infantry.
                case TroopsGroupId.Armoured: return "forms-common-troopsOrderIdArmoured";
                case TroopsGroupId.Artillery: return "forms-common-troopsOrderIdArtillery";
                case TroopsGroupId.Aerospace: return "forms-common-troopsOrderIdAerospace";
                case TroopsGroupId.Robots: return "forms-common-troopsOrderIdRobots";
                default:
                    return string.Empty;
            }
        }
    }

}
