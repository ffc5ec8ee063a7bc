using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;
using Assets.Model.Common.Localization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Support data for a type: a Capacity multiplier and, per troop kind, the troop types it
    /// boosts with their bonuses.
    /// </summary>
    public class SupportParameters
    {
        [Json("c")]
        public int Capacity;

        [Json("a")]
        public List<SupportItem> Attack;

        [Json("i")]
        public List<SupportItem> Intelligence;

        [Json("d")]
        public List<SupportItem> Defense;

        /// <summary>
        /// True if the type is in any of the three lists. A null list counts as empty.
        /// </summary>
        public bool Supports(TroopsTypeId typeId)
        {
            return (Attack != null && Attack.Any(item => item.TroopsTypeId == typeId)) ||
                   (Intelligence != null && Intelligence.Any(item => item.TroopsTypeId == typeId)) ||
                   (Defense != null && Defense.Any(item => item.TroopsTypeId == typeId));
        }

        [JsonSkip]
        public double MaxAttack
        {
            // Largest bonus in the list times Capacity. For example, bonuses 0.1 and 0.25 with
            // Capacity 4 give 1.0. A null or empty list gives 0.
            get { return GetMaxValue(Attack) * Capacity; }
        }

        [JsonSkip]
        public double MaxDefence
        {
            get { return GetMaxValue(Defense) * Capacity; }
        }

        [JsonSkip]
        public double MaxIntelligence
        {
            get { return GetMaxValue(Intelligence) * Capacity; }
        }

        /// <summary>
        /// The list for the given kind must not be null. Any kind other than the three handled ones
        /// throws.
        /// </summary>
        public IEnumerable<int> GetSupportedGroup(TroopsKindId currentKind)
        {
            switch (currentKind)
            {
                case TroopsKindId.Attacking:
                    return Attack.Select(x => (int) x.TroopsTypeId).ToList();

                case TroopsKindId.Defensive:
                    return Defense.Select(x => (int) x.TroopsTypeId).ToList();

                case TroopsKindId.Recon:
                    return Intelligence.Select(x => (int) x.TroopsTypeId).ToList();
            }

            throw new Exception("Invalid TroopsKindId");
        }

        /// <summary>
        /// The running maximum starts at 0, so a null or empty list, or one with only zero or
        /// negative bonuses, yields 0.
        /// </summary>
        double GetMaxValue(List<SupportItem> items)
        {
            double result = 0;

            if (items == null)
            {
                return result;
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Bonus > result)
                {
                    result = items[i].Bonus;
                }
            }

            return result;
        }
    }

    public class SupportItem
    {
        [Json("t")]
        public TroopsTypeId TroopsTypeId;
        [Json("b")]
        public double Bonus;
    }

    public class BattleBehaviour
    {
        [Json("d")]
        public bool AbsoluteLosses;

        [Json("c")]
        public bool CivilUnit;
    }

    public static class TroopsTypeInfoHelper
    {
        public static string GetUnitKind(TroopsKindId kind)
        {
            switch (kind)
            {
                case TroopsKindId.Attacking:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking");
                case TroopsKindId.Defensive:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindDefensice");
                case TroopsKindId.Recon:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindRecon");
            }

            throw new Exception("invalid unit kind");
        }

        public static string GetUnitGroup(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupInfantry");

                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupCavalery");

                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupBestiary");

                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupMagistrate");
                
                case TroopsGroupId.Bugs:
                    return "Bugs";

                case TroopsGroupId.Robots:
                    return Localizer.Instance.Localize("forms-unitInfo-unitKindRobots");
            }
            
            throw new Exception("Invalid group id");
        }
    }
}
