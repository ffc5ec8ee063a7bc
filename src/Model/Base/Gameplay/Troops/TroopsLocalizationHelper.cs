/*
 * Maps troop orders, filters, map targets and troop groups to localization keys for troop lists
 * and moving-unit rows. Results come in two kinds. GetUserOrderIdTitle, the four location
 * order-title methods and GetTradingUnitInfoText pass the key through Localizer.Instance.Localize
 * and return display text. The other methods return the raw key, which the caller must localize.
 * GetTroopsInfoTitle delegates moving units to GetMovingUnitOrderIdTitle, which in turn uses
 * GetOrderIdTitle. The class keeps no mutable state.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Raids;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.Model.Base.Gameplay.Troops
{
    public static class TroopsLocalizationHelper
    {
        /// <summary>
        /// Keys for the owner filter, by position. Index 0 is the shared "all" key, so reordering
        /// the entries changes which label each index shows.
        /// </summary>
        public static readonly string[] OwnerFilterStr = new[]
        {
            "forms-troopsInfo-filterAll",
            "forms-troopsInfo-filterMine",
            "forms-troopsInfo-filterAlly"
        };

        /// <summary>
        /// Keys for the type filter, by position. It reuses the same "all" key at index 0 as
        /// OwnerFilterStr.
        /// </summary>
        public static readonly string[] TypeFilterStr = new[]
        {
            "forms-troopsInfo-filterAll",
            "forms-troopsInfo-filterAttack",
            "forms-troopsInfo-filterDefense",
            "forms-troopsInfo-filterIntelligence"
        };

        /// <summary>
        /// Returns a raw key and tests caravans first, then returning units, then the outgoing
        /// order. For example, a returning non-caravan unit with TargetUserId 0 gets the
        /// reinforcement title. A returning unit aimed at any other user id gets the generic return
        /// key.
        /// </summary>
        public static string GetMovingUnitOrderIdTitle(Unit unit)
        {
            // A trading payload decides the result by itself, so caravans never reach the troop
            // payload checks.
            if (unit.TradingPayload != null)
                return unit.StateMovingBack == null ? "forms-commandCenter-movingUnits-caravan"  : "forms-commandCenter-movingUnits-caravanReturns";

            if (unit.StateMovingBack != null && unit.TargetUserId == 0)
                return GetOrderIdTitle(TroopsOrderId.Reinforcement);

            // Only outgoing units read TroopsPayload.Order, so TroopsPayload must be non-null for
            // them.
            return unit.StateMovingBack == null ? GetOrderIdTitle(unit.TroopsPayload.Order) : "forms-common-troopsOrderIdReturn";
        }

        /// <summary>
        /// Returns the raw common key for an order. Return gives the same key that
        /// GetMovingUnitOrderIdTitle uses for returning units.
        /// </summary>
        public static string GetOrderIdTitle(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Reinforcement:
                    return "forms-common-troopsOrderIdReinforcement";
                case TroopsOrderId.Attack:
                    return "forms-common-troopsOrderIdAttack";
                case TroopsOrderId.Robbery:
                    return "forms-common-troopsOrderIdRobbery";
                case TroopsOrderId.Intelligence:
                    return "forms-common-troopsOrderIdIntelligence";
                case TroopsOrderId.Bunker:
                    return "forms-common-troopsOrderIdBunker";
                case TroopsOrderId.Return:
                    return "forms-common-troopsOrderIdReturn";
                case TroopsOrderId.Occupation:
                    return "forms-common-troopsOrderIdOccupation";
            }
            // Order values without a case give an empty string instead of a key.
            return string.Empty;
        }

        /// <summary>
        /// Builds localized text for an order aimed at a user. isCurrentUserTarget chooses between
        /// "from user" and "to user" wording for reinforcements and raids. Intelligence and Bunker
        /// ignore both flags, and only Return reads isCurrentUserOwner.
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
                // Return splits three ways, and every flag combination not matched by the first
                // two tests falls through to the recall key.
                case UnitOrderId.Return:
                    if (isCurrentUserOwner && isCurrentUserTarget) //возвращение своих войск из бункера
                        strLocalPath = "forms-commandCenter-movingUnitsFromBunker";
                    else if (!isCurrentUserOwner && isCurrentUserTarget) //ограбление игрока
                        strLocalPath = "forms-commandCenter-movingUnitsRaidFromUser";
                    else
                        strLocalPath =  "forms-commandCenter-movingUnitsRecallFromUser";
                    break;
            }
            // Orders without a case leave the path empty, so the method returns an empty string
            // without calling the localizer.
            return strLocalPath != string.Empty ? Localizer.Instance.Localize(strLocalPath) : string.Empty;
        }

        /// <summary>
        /// Localized text for orders aimed at a deposit. isDynamicMine picks the dynamic-mine
        /// variant of each key, and the troop order is read only for Robbery and Occupation.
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
                    // An Attack order picks the dynamic-mine attack key even when isDynamicMine is
                    // false. For example, Robbery with order Robbery and isDynamicMine false gives
                    // the plain deposit raid key.
                    strLocalPath = order == TroopsOrderId.Attack ? "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine-attack" 
                                    : (isDynamicMine ? "forms-commandCenter-movingUnitsRaidToDeposit-dynamicMine" : "forms-commandCenter-movingUnitsRaidToDeposit");
                    break;
                case UnitOrderId.Intelligence:
                    strLocalPath = isDynamicMine ? "forms-commandCenter-movingUnitsEspionageToDeposit-dynamicMine" : "forms-commandCenter-movingUnitsEspionageToDeposit";
                    break;
                case UnitOrderId.Return:
                    strLocalPath = isDynamicMine ? "forms-commandCenter-movingUnitsRecallFromDeposit-dynamicMine" : "forms-commandCenter-movingUnitsRecallFromDeposit";
                    break;
                // Returning here keeps strLocalPath definitely assigned before Localize and skips
                // localization for orders such as Bunker.
                default:
                    return string.Empty;
            }
            return Localizer.Instance.Localize(strLocalPath);
        }

        /// <summary>
        /// Localized text for orders aimed at a raid location. Robbery and Occupation share one
        /// key, and unlisted orders such as Bunker give an empty string.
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
        /// Follows the same scheme with emitter keys: each of the four order groups maps to one
        /// key, and anything else gives an empty string.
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
        /// Follows the same scheme for an alliance city target. Bunker and other unlisted orders
        /// give an empty string without calling the localizer.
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
        /// Returns the raw key for an empty troop list. A null filter and any filter without its
        /// own key both get the generic no-troops key.
        /// </summary>
        public static string GetEmptyListText(TroopsFilterCategories? filter)
        {
            if (filter == null) return "forms-commandCenter-NoTroops";

            if (filter == TroopsFilterCategories.ThisUserInBunker) return "forms-troopsSending-noTroopsInBunkerToSend";
            if (filter == TroopsFilterCategories.ThisUserAll) return "forms-troopsInfo-thisUserAllTroops-empty";
            if (filter == TroopsFilterCategories.AllFriendly) return "forms-troopsInfo-allFriendlyTroopsInSector-empty";
            if (filter == TroopsFilterCategories.AllyUnitsAll) return "forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList";

            return "forms-commandCenter-NoTroops";
        }

        /// <summary>
        /// Localized caption for a caravan row. A null unit or a unit with no trading payload gives
        /// an empty string.
        /// </summary>
        public static string GetTradingUnitInfoText(UserReadContext user, Unit unit, bool isCurrUserOwner)
        {
            if (unit == null || unit.TradingPayload == null)
                return string.Empty;

            // Returning caravans use one key whatever isCurrUserOwner is. Outgoing caravans get
            // "to" for the owner and "from" for everyone else.
            if (unit.StateMovingBack != null)
                return Localizer.Instance.Localize("forms-commandCenter-movingCaravansReturning-from");

            var resPath = isCurrUserOwner ? "forms-commandCenter-movingCaravans-to" : "forms-commandCenter-movingCaravans-from";
            return Localizer.Instance.Localize(resPath);
        }

        /// <summary>
        /// Returns the raw destination key, chosen by target type and then by the sign of
        /// TargetUserId. Target types other than user-or-location and raid location throw.
        /// </summary>
        public static string GetMovingUnitTargetTitle(bool isCurrentUser, Unit unit, bool isEmitter)
        {
            switch (unit.TargetTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    // A non-negative TargetUserId counts as a user target. A negative one counts
                    // as a location, and isEmitter selects the emitter keys.
                    if (unit.TargetUserId >= 0)
                    {
                        // Only an outgoing caravan owned by AppModel.UserId gets the "to user"
                        // key. Returning caravans and other players' caravans get the "from user"
                        // key.
                        if (unit.TradingPayload != null)
                            return unit.StateMovingBack == null && unit.OwnerUserId == AppModel.UserId
                                       ? "forms-commandCenter-movingUnits-caravanToUser"
                                       : "forms-commandCenter-movingUnitsUnitFromUser";
                        // Non-caravan units aimed at a user must carry a troop payload, otherwise
                        // the method throws.
                        if (unit.TroopsPayload == null)
                            throw new Exception("MovingUnit: underfined unit aim");
                        // This test runs before the return test, so another player's unit
                        // targeting the current user gets this key even while it is moving back.
                        if (unit.OwnerUserId != AppModel.UserId && unit.TargetUserId == AppModel.UserId) return "forms-commandCenter-movingUnitsUnitToCurrentUser"; 
                        // A Return order and a set StateMovingBack both count as returning. Only
                        // here does isCurrentUser matter: it picks the bunker key.
                        if ((unit.TroopsPayload.Order == TroopsOrderId.Return || unit.StateMovingBack != null)) return isCurrentUser ? "forms-commandCenter-movingUnitsUnitFromBunker" : "forms-commandCenter-movingUnitsUnitFromUser";
                        return unit.TroopsPayload.Order != TroopsOrderId.Bunker ? "forms-commandCenter-movingUnitsUnitToUser" : "forms-commandCenter-movingUnitsUnitToBunker";
                    }
                    if (isEmitter) return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromEmitter" : "forms-commandCenter-movingUnitsUnitToEmitter";
                    return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromLocation" : "forms-commandCenter-movingUnitsUnitToLocation";
                // Raid locations ignore target ids and payloads, and only StateMovingBack chooses
                // the key.
                case MapObjectTypeId.RaidLocation:
                    return unit.StateMovingBack != null ? "forms-commandCenter-movingUnitsUnitFromRaidLocation" : "forms-commandCenter-movingUnitsUnitToRaidLocation";
            }
            throw new Exception("Underfined MapObjectType");
        }

        /// <summary>
        /// Returns the raw title key for a troop info list. The general friendly and own-troop
        /// filters share one rule, and Moving delegates to GetMovingUnitOrderIdTitle.
        /// </summary>
        public static string GetTroopsInfoTitle(TroopsFilterCategories filter, Unit unit, long? targetId, bool isDynamicMine)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllyUnitInEmitter:
                    return "forms-emitter-unitsTab-reinforcementUnit";
                case TroopsFilterCategories.AllyUnitInAllianceCity:
                    return "forms-allianceCity-unitsTab-reinforcementUnit";
                case TroopsFilterCategories.AllFriendly:
                case TroopsFilterCategories.ThisUserAll:
                case TroopsFilterCategories.AllyUnitsAll:
                case TroopsFilterCategories.AllyUnit:
                case TroopsFilterCategories.ThisUserInOtherSector:
                    // A non-null negative targetId marks a location, as in
                    // GetMovingUnitTargetTitle. For example, -5 with isDynamicMine true gives the
                    // dynamic location title, while null or 5 gives the in-sector title.
                    return ((targetId != null) && (targetId < 0))
                               ? (isDynamicMine ? "forms-troopsInfo-title-troopsInDynamicLocation" : "forms-troopsInfo-title-troopsInLocation")
                               : "forms-commandCenter-inSectorFriendlyTroops";
                case TroopsFilterCategories.AllUnitsInEmitter:
                    return "forms-troopsInfo-troopsInEmitter";
                case TroopsFilterCategories.AllUnitsInAllianceCity:
                    return "forms-troopsInfo-troopsInAllianceCity";
                case TroopsFilterCategories.ThisUserInBunker:
                    return "forms-commandCenter-inSectorTroopsInBunker";
                // Moving with a null unit breaks out to the empty string, as does any filter
                // without a case.
                case TroopsFilterCategories.Moving:
                    if (unit != null)
                        return GetMovingUnitOrderIdTitle(unit);
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Casts the number to TroopsGroupId and returns a raw key for only the five listed groups.
        /// </summary>
        public static string GetTroopsGroupIdTitle(int groupId)
        {
            switch ((TroopsGroupId)groupId)
            {
                case TroopsGroupId.Infantry: return "forms-common-troopsGroupIdInfantry";
                case TroopsGroupId.Armoured: return "forms-common-troopsOrderIdArmoured";
                case TroopsGroupId.Artillery: return "forms-common-troopsOrderIdArtillery";
                case TroopsGroupId.Aerospace: return "forms-common-troopsOrderIdAerospace";
                case TroopsGroupId.Robots: return "forms-common-troopsOrderIdRobots";
            }
            // Other values give an empty string, including variant groups such as Infantry2, which
            // TroopsPowerBuilder folds into their base group.
            return string.Empty;
        }
    }
}
