/*
 * Compares, scores and names troop types. It maps mutant troop types to their regular type to find
 * the upgrade technology. It also hands attack, defence, recon and unit-to-troop queries on to the
 * user's troop and unit wrappers. GetRegularTroopIfCurrentMuntant is the shared step: GetTroopTech
 * and GetTroopTechType look up StaticData's TroopsUpgradeTechnologiesIds by the regular type's id,
 * so a mutant shares its regular type's technology and level.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Common.Misc
{
    public static class TroopsHelper
    {
        public static int CompareTroops(UserReadContext user, SceneObjectType first, SceneObjectType second, int pts1, int pts2)
        {
            var firstInfo = first.TroopsInfo;
            var secondInfo = second.TroopsInfo;
            
            // Troops are ordered by the given points first; the troop types only decide ties.
            var result = pts1.CompareTo(pts2);
            if (result != 0)
            {
                return result;
            }
            // The tie-break branch is chosen by the first type's kind alone: attacking types
            // compare level-1 attack points, and all others compare the user's defender power.
            if (firstInfo.KindId == TroopsKindId.Attacking)
            {
                return firstInfo.GetLevelInfo(1).AttackPoints.CompareTo(secondInfo.GetLevelInfo(1).AttackPoints);
            }
            return user.Troops.GetDefenderPower(user, first).CompareTo(user.Troops.GetDefenderPower(user, second));
        }

        public static int CalculatePower(SceneObjectType type)
        {
            var result = 0;

            var info = type.TroopsInfo;

            // Recon types score 1 whatever their group.
            if (info.KindId == TroopsKindId.Recon)
            {
                return 1;
            }

            // Attacking adds 1 to the group weight, so an attacking Artillery type scores 7 and a
            // non-attacking Infantry type scores 2.
            if (info.KindId == TroopsKindId.Attacking)
            {
                result += 1;
            }

            switch (info.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    result += 2;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    result += 6;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    result += 4;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    result += 8;
                    break;
                default:
                    // Any group outside the four pairs throws.
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        public static string GetTroopNameString(UserReadContext user, SceneObjectType type)
        {
            var tech = GetTroopTech(user, type);
            // A missing technology counts as level 0, which adds no level suffix and leaves just
            // the name.
            var level = (tech != null) ? tech.Level : 0;
            var typeId = (level != 0) ? Localizer.Instance.Localize("forms-unitShop-level", level) : string.Empty;
            return string.Format("{0} {1}", type.Name, typeId);
        }

        private static SceneObject GetTroopTech(UserReadContext user, SceneObjectType unitType)
        {
            // A mutant uses its regular type's technology; a regular type is used as it is.
            var targetUnitType = GetRegularTroopIfCurrentMuntant(unitType) ?? unitType;

            if (StaticData.Current.TroopsUpgradeTechnologiesIds.ContainsKey(targetUnitType.Id))
            {
                // The technology id comes from static data, and the user's own technology object
                // supplies the level.
                return user.Technologies[StaticData.Current.TroopsUpgradeTechnologiesIds[targetUnitType.Id]];
            }

            return null;
        }

        public static SceneObjectType GetTroopTechType(SceneObjectType unitType)
        {
            var techIdSource = unitType.Id;
            
            var regularUnit = GetRegularTroopIfCurrentMuntant(unitType);
            if (regularUnit != null)
            {
                techIdSource = regularUnit.Id;
            }

            int techId;
            // Returns the static type of the technology, not the user's progress; null when the
            // troop has no upgrade technology.
            return StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(techIdSource, out techId) ? StaticData.GetObjectType(techId) : null;
        }

        public static SceneObjectType GetRegularTroopIfCurrentMuntant(SceneObjectType unitType)
        {
            SceneObjectType mutationRegularUnit = null;

            // The type id is read as a TroopsTypeId. ToRegular leaves a regular id unchanged,
            // which is how a mutant is told apart.
            var targetMutationId = (TroopsTypeId)unitType.Id;
            var regularId = targetMutationId.ToRegular();

            if (regularId != targetMutationId)
            {
                mutationRegularUnit = StaticData.GetObjectType((int) regularId);
            }

            // Null for a regular type, so callers fall back to the type itself.
            return mutationRegularUnit;
        }

        public static int? GetTroopTechLevel(UserReadContext user, SceneObjectType unitType)
        {
            var troopTech = GetTroopTech(user, unitType);
            // Null rather than 0 when there is no technology, unlike GetTroopNameString.
            return (troopTech == null) ? null : (int?) troopTech.Level;
        }

        /// <summary>
        /// The user's troops give these strings (TroopsWrapperReadOnly); the helper hands on to them.
        /// </summary>
        public static string GetAttackString(UserReadContext user, SceneObjectType type, TroopsOwnerType ownerType = TroopsOwnerType.Own, bool round = false)
        {
            return user.Troops.GetAttackString(user, type, ownerType, round);
        }

        public static string GetDefenderString(UserReadContext user, SceneObjectType type, bool round = false)
        {
            return user.Troops.GetDefenderString(user, type, round);
        }

        public static string GetReconString(UserReadContext user, SceneObjectType type, TroopsOwnerType ownerType = TroopsOwnerType.Own, bool round = false)
        {
            return user.Troops.GetReconString(type, ownerType, round);
        }

        /// <summary>
        /// The training time of one unit; another player's is not shown.
        /// </summary>
        public static string GetTrainingTimeString(UserReadContext user, int typeId, long trainingSeconds, TroopsOwnerType ownerType)
        {
            return ownerType == TroopsOwnerType.Own
                ? TimeSpan.FromSeconds(trainingSeconds).GetDateTimeString(DateFormatModes.Full, true)
                : "??";
        }

        /// <summary>
        /// The troops these units carry that belong to the player (UnitWrapperReadOnly.UnitsToTroops).
        /// </summary>
        public static Troops UnitsToTroops(IEnumerable<Unit> units)
        {
            // The read context is disposed when the using block ends; units is copied to a list
            // before the call.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return user.Units.UnitsToTroops(user, units.ToList());
            }
        }
    }
}
