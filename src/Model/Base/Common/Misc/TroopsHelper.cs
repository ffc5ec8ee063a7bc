/*
 * Static helpers that rank, score, name and map troop types using each type's TroopsInfo, the
 * tables in StaticData and the user's troops and technologies. A mutant type is first mapped back
 * to its regular type by GetRegularTroopIfCurrentMuntant, and the upgrade-technology lookups in
 * GetTroopTech and GetTroopTechType run on that regular id, so a mutant and its regular form
 * resolve to the same technology. GetTroopNameString and GetTroopTechLevel build on GetTroopTech.
 * GetTroopsGroupIconId folds each paired group id onto one icon.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;

namespace Assets.Model.Base.Common.Misc
{
    public static class TroopsHelper
    {
        /// <summary>
        /// Orders two troop types for sorting, first by the caller's pts1 and pts2. When those tie
        /// and the first type is a Destroyer, the level-1 AttackPoints of both types decide;
        /// otherwise the user's defender power decides. Only info1's kind picks which tie-break is
        /// used. Example: with pts 5 and 5 and Destroyer attack 12 against 9, the result is
        /// positive.
        /// </summary>
        public static int CompareTroops(UserReadContext user, SceneObjectType first, SceneObjectType second, int pts1, int pts2)
        {
            var info1 = first.TroopsInfo;
            var info2 = second.TroopsInfo;

            var ret = pts1.CompareTo(pts2);
            if (ret != 0)
                return ret;

            if (info1.KindId == TroopsKindId.Destroyer)
                return info1.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints.CompareTo(info2.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints);

            return user.Troops.GetDefenderPower(first).CompareTo(user.Troops.GetDefenderPower(second));
        }

        /// <summary>
        /// Scores a troop type. Recon always returns 1, whatever its group. Other kinds start from
        /// a group base of 2 for Infantry, 4 for Armoured, 6 for Artillery or 8 for Aerospace, with
        /// each paired "2" group scoring the same as its base, and Destroyer adds 1. Example: a
        /// Destroyer in Artillery2 gives 1 + 6 = 7. Any other group, Robots included, throws
        /// ArgumentOutOfRangeException unless the type is Recon.
        /// </summary>
        public static int CalculatePower(SceneObjectType type)
        {
            var power = 0;

            var info = type.TroopsInfo;
            if (info.KindId == TroopsKindId.Recon)
                return 1;
            if (info.KindId == TroopsKindId.Destroyer)
                power++;

            switch (info.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    power += 2;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    power += 6;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    power += 4;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    power += 8;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return power;
        }

        /// <summary>
        /// Puts the localized level text of the type's upgrade technology after the type name. When
        /// there is no technology or its level is 0, the level part is empty and the result still
        /// ends with the separating space.
        /// </summary>
        public static string GetTroopNameString(UserReadContext user, SceneObjectType type)
        {
            var troopTechType = GetTroopTech(user, type);
            var troopTechLevel = troopTechType != null ? troopTechType.Level : 0;
            var levelString = troopTechLevel != 0 ? Localizer.Instance.Localize("forms-unitShop-level", troopTechLevel) : String.Empty;

            return String.Format("{0} {1}", type.Name, levelString);
        }

        /// <summary>
        /// Returns the user's technology object that upgrades this troop type, or null when the
        /// upgrade table has no entry for the id. For a mutant, the lookup uses its regular type's
        /// id.
        /// </summary>
        public static SceneObject GetTroopTech(UserReadContext user, SceneObjectType unitType)
        {
            var currentType = GetRegularTroopIfCurrentMuntant(unitType) ?? unitType;
            if (StaticData.Current.TroopsUpgradeTechnologiesIds.ContainsKey(currentType.Id))
                return user.Technologies[StaticData.Current.TroopsUpgradeTechnologiesIds[currentType.Id]];
            return null;
        }

        /// <summary>
        /// Applies the same id mapping as GetTroopTech but returns the technology's static type
        /// instead of the user's object, so it needs no user. It returns null when no upgrade
        /// technology is registered for the id.
        /// </summary>
        public static SceneObjectType GetTroopTechType(SceneObjectType unitType)
        {
            var id = unitType.Id;
            var mutationType = GetRegularTroopIfCurrentMuntant(unitType);
            if (mutationType != null)
                id = mutationType.Id;
            int techId;
            if (StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(id, out techId))
                return StaticData.GetObjectType(techId);
            return null;
        }

        /// <summary>
        /// Casts the type id to TroopsTypeId and lets ToRegular decide the result. It returns the
        /// regular type when the id changes and null when the type is already regular, which
        /// callers turn back into the original type with ??.
        /// </summary>
        public static SceneObjectType GetRegularTroopIfCurrentMuntant(SceneObjectType unitType)
        {
            SceneObjectType ret = null;
            var muntantId = (TroopsTypeId)unitType.Id;
            var current = muntantId.ToRegular();
            if (current != muntantId)
                ret = StaticData.GetObjectType((int)current);

            return ret;
        }

        /// <summary>
        /// Returns null when no technology is found, so callers can tell "no technology" apart from
        /// level 0. GetTroopNameString folds both cases into an empty level text.
        /// </summary>
        public static int? GetTroopTechLevel(UserReadContext user, SceneObjectType unitType)
        {
            var sceneObject = GetTroopTech(user, unitType);

            return sceneObject != null ? (int?)sceneObject.Level : null;
        }

        /// <summary>
        /// Each paired group shares its base group's icon, and any group without a case falls back
        /// to the Infantry icon.
        /// </summary>
        public static TroopsGroupIconId GetTroopsGroupIconId(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return TroopsGroupIconId.Infantry;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return TroopsGroupIconId.Armoured;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return TroopsGroupIconId.Artillery;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return TroopsGroupIconId.Aerospace;
                case TroopsGroupId.Robots:
                    return TroopsGroupIconId.Robots;
                default:
                    return TroopsGroupIconId.Infantry;
            }
        }

        public enum TroopsGroupIconId
        {
            Infantry,
            Artillery,
            Armoured,
            Aerospace,
            Robots,
            Bugs,
        }
    }
}
