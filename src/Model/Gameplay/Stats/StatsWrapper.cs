/*
 * Records one user's gameplay progress by changing counters in the user's stats and common data.
 * Callers report events such as a finished building or technology, mined resources, trained
 * troops, reinforcements and caravans. Each method adds to or subtracts from the counter that the
 * base class's GetValue later reads. Cancel methods undo a report by passing a negated count or by
 * decrementing. Constructing the wrapper reports achievement progress to the social services at
 * once, through ProcessSocialAchievements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Misc.FreeGifts;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Stats
{
    public class StatsWrapper : StatsWrapperReadOnly
    {
        public StatsWrapper(User user) : base(user)
        {
            ProcessSocialAchievements();
        }

        /// <summary>
        /// These setters hide the base class's read-only views of the same names. Through a
        /// StatsWrapper reference, callers get the underlying list itself and can replace it.
        /// Through a StatsWrapperReadOnly reference, they still see a read-only wrapper or an empty
        /// sequence.
        /// </summary>
        public List<int> BoughtTroopKitIds
        {
            get { return CommonData.BoughtTroopKitIds; }
            set { CommonData.BoughtTroopKitIds = value; }
        }

        public List<int> BoughtResourceKitIds
        {
            get { return CommonData.BoughtResourceKitIds; }
            set { CommonData.BoughtResourceKitIds = value; }
        }

        public List<AllianceAchievementForUser> AllianceAchievements
        {
            get { return StatsData.AllianceAchievements; }
            set { StatsData.AllianceAchievements = value; }
        }

        public FreeGiftsInfo FreeGifts
        {
            get { return StatsData.FreeGifts; }
            set { StatsData.FreeGifts = value; }
        }

        public void MinedResources(Resources res)
        {
            // Threshold is called on res with Resources.Zero and Resources.MaxValue as bounds.
            // Only then is the amount added to the MinedResources total, which GetValue reads for
            // the mining statistics.
            res.Threshold(Resources.Zero, Resources.MaxValue);

            StatsData.MinedResources.Add(res);
        }

        /// <summary>
        /// Classifies a completed building or technology and bumps one counter per category. Level
        /// 1 counts as newly built or learned, and higher levels as upgrades. A level-0 or
        /// still-constructing object throws InvalidOperationException, and one with neither
        /// building nor technology info throws ArgumentException. An object with both kinds of info
        /// is counted in both sections.
        /// </summary>
        public void ObjectFinished(SceneObject sceneObject)
        {
            var level = sceneObject.Level;
            if ((level == 0) || sceneObject.InProgress)
                throw new InvalidOperationException("Object has zero level or is constructing");

            var isBuilding = sceneObject.BuildingInfo != null;
            var isFunctional = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
            var isTechnology = sceneObject.TechnologyInfo != null;

            if (!isTechnology && !isBuilding)
                throw new ArgumentException("Method could be called for buildings or technologies only", "sceneObject");

            // Example: a level 3 object is an upgrade, and so is a level 2 object unless its type
            // is one of the three building type ids listed below.
            var isUpgrade = level > 1;

            // Somewhere several turret buildings counted as been upgraded
            // while they were just built one by one in separate times.
            if (level == 2)
                if (sceneObject.TypeId == BuildingTypeId.BuildingIdHousingEstate ||
                    sceneObject.TypeId == BuildingTypeId.BuildingIdUraniumMine ||
                    sceneObject.TypeId == BuildingTypeId.BuildingIdTitaniumShaft)
                    isUpgrade = false;


            if (isBuilding)
            {
                if (isFunctional && !isUpgrade)
                    StatsData.FunctionalBuildingsFinished++;

                if (isFunctional && isUpgrade)
                    StatsData.FunctionalBuildingsUpgraded++;

                // Non-functional buildings count as finished on every call, whatever their level.
                // Turret and missile-turret ids are checked only when the building has a
                // DefensiveKind, because they sit inside the same HasValue condition. With no
                // kind, the building counts as decor.
                if (!isFunctional)
                {
                    var building = sceneObject.Type.BuildingInfo;
                    var kind = building.DefensiveKind;
                    if (kind.HasValue &&
                        (kind.Value == DefensiveKind.Gate ||
                         kind.Value == DefensiveKind.Mine ||
                         kind.Value == DefensiveKind.Tower ||
                         kind.Value == DefensiveKind.DefenseObjects ||
                         kind.Value == DefensiveKind.Robot ||
                         BuildingTypeId.BuildingIdsTurrets.Contains(sceneObject.TypeId) ||
                         BuildingTypeId.BuildingIdsMissileTurrets.Contains(sceneObject.TypeId)))
                    {
                        StatsData.DefensiveBuildingsFinished++;
                    }
                    else
                    {
                        StatsData.DecorBuildingsFinished++;
                    }
                }
            }

            if (isTechnology)
            {
                if (isUpgrade)
                    StatsData.TechnologiesUpgraded++;
                else
                    StatsData.TechnologiesLearned++;
            }
        }

        public void ReinforcementSent(Troops.Troops troops)
        {
            if (StatsData == null)
                return;
            // Adds the troops' Capacity() to the total that GetValue returns for
            // ReinforcementsSent.
            StatsData.ReinforcementTroopsSent += troops.Capacity();
        }

        public void ReinforcementCanceled(Troops.Troops troops)
        {
            StatsData.ReinforcementTroopsSent -= troops.CountByType.Sum(pair => pair.Value);
        }

        /// <summary>
        /// Each CountByType entry is resolved to its static object type and counted through the
        /// per-type overload below. The cancel variant passes the same counts negated, so 5 units
        /// become -5.
        /// </summary>
        public void TroopsBuilt(Troops.Troops troops)
        {
            foreach (var pair in troops.CountByType)
                TroopsBuilt(StaticData.GetObjectType(pair.Key), pair.Value);
        }

        public void TroopsBuiltCanceled(Troops.Troops troops)
        {
            foreach (var pair in troops.CountByType)
                TroopsBuilt(StaticData.GetObjectType(pair.Key), -pair.Value);
        }

        public void CaravanSended()
        {
            StatsData.CaravansSent++;
        }

        public void CaravanCanceled()
        {
            StatsData.CaravansSent--;
        }

        /// <summary>
        /// Each troop type feeds two counters, one by kind and one by group. For example, 10
        /// attacking infantry add 10 to AttackingTroopsBuilt and 10 to InfantryTroopsBuilt. An
        /// unknown kind throws before anything changes. An unknown group throws after the kind
        /// counter has already been updated.
        /// </summary>
        public void TroopsBuilt(SceneObjectType type, long count)
        {
            switch (type.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    StatsData.AttackingTroopsBuilt += count;
                    break;
                case TroopsKindId.Defensive:
                    StatsData.DefensiveTroopsBuilt += count;
                    break;
                case TroopsKindId.Recon:
                    StatsData.ReconTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (type.TroopsInfo.GroupId)
            {
                // Each group and its second variant share one counter.
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    StatsData.InfantryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    StatsData.ArtilleryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    StatsData.ArmouredTroopsBuilt += count;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    StatsData.AerospaceTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
