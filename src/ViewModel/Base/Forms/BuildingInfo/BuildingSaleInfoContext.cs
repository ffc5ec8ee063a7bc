/*
 * Fills the sale and upgrade panel for a building's next level: construction time and its title,
 * experience gained, whether the level is free, the required user level, and the normal and
 * instant prices. Set reads the next level's sale info from the object's type and returns early,
 * leaving every property unchanged, when that level is out of range or has no info. The private
 * helpers each compute one piece from the read-only user context. When a current robot reference
 * is passed, the displayed price is that robot's price subtracted from the upgrade price.
 */
#region

using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;

#endregion

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingSaleInfoContext : SimpleContext
    {
        public readonly StringProperty ConstructionTimeTitle = new StringProperty();

        public readonly StringProperty ConstructionSeconds = new StringProperty();

        public readonly ResourcesContext Price = new ResourcesContext();

        public readonly ResourcesContext InstantPrice = new ResourcesContext();

        public readonly IntProperty RequiredUserLevel = new IntProperty();

        public readonly IntProperty Experience = new IntProperty();

        public readonly BoolProperty IsFree = new BoolProperty();

        public void Set(UserReadContext user, SceneObject sceneObject, UserRef<SceneObject> currentRobotRef)
        {
            SaleableTypeInfo typeInfo = sceneObject.Type.SaleableInfo;
            int nextLevel = sceneObject.NextLevel;
            // Levels below zero or above the number of level entries are rejected here. A level
            // equal to the count passes this check and is caught by the null check on the fetched
            // level info.
            if (nextLevel < 0 || nextLevel > typeInfo.LevelInfos.Length) { return; }
            SaleableLevelInfo levelInfo = typeInfo.GetLevelInfo<SaleableLevelInfo>(nextLevel);
            if (levelInfo == null) { return; }
            ConstructionSeconds.Set(GetConstructionSeconds(user, sceneObject));
            ConstructionTimeTitle.SetLocalizedValue(GetConstructionTimeTitle(user, sceneObject));
            Experience.Set(user.Experience.GetPoints(sceneObject, true));
            IsFree.Set(levelInfo.Price.IsEmpty());
            SetResourcePrice(user, sceneObject, levelInfo, currentRobotRef);
            // When the level defines no required user level, RequiredUserLevel keeps whatever
            // value an earlier Set gave it.
            if (levelInfo.RequiredUserLevel.HasValue)
            {
                RequiredUserLevel.Set(levelInfo.RequiredUserLevel.Value);
            }
        }

        private static string GetConstructionTimeTitle(UserReadContext user, SceneObject sceneObject)
        {
            bool levelIsZeroOrStorageIsEmpty = user.Construction.CheckLocalStorage(sceneObject);
            // Traced by level, with s as the storage check result: level 0 always gets the
            // construction title; level 1 gets it only when s is true; level 2 or above can never
            // satisfy both clauses, so it always gets the upgrade title.
            return (sceneObject.Level == 0 || levelIsZeroOrStorageIsEmpty) && (sceneObject.Level <= 1 || !levelIsZeroOrStorageIsEmpty) ?
                "forms-buildingInfo-saleInfo-construcrionTime" :
                "forms-buildingInfo-saleInfo-upgradeTime";
        }

        private static string GetConstructionSeconds(UserReadContext user, SceneObject sceneObject)
        {
            TimeSpan constructionTime = TimeSpan.FromTicks(user.ConstructionData.GetConstructionTicks(sceneObject));
            // A zero duration shows the localized "immediately" text instead of a formatted
            // three-part time.
            return ((constructionTime != TimeSpan.Zero) ? 
                FormatHelper.GetDateTimeString(constructionTime, DateFormatModes.ThreeValues, false, false, false, false) : 
                Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade"));
        }

        private void SetResourcePrice(UserReadContext user, SceneObject sceneObject, SaleableLevelInfo levelInfo, UserRef<SceneObject> currentRobotRef)
        {
            Resources upgradeCost = user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel);
            var supplement = string.Empty;
            var additionalResources = AdditionalResources.GetAdditionalResources(levelInfo);
            Resources missingResources;
            // When replacing a robot, the robot's level-1 price is subtracted and missing
            // resources are recomputed against the user's raw resources. Example: upgrade gold 500
            // and robot gold 200 give the supplement " (500 - 200)" and a shown cost of 300.
            // Otherwise the precomputed missing resources of the object are used.
            if (!currentRobotRef.IsNull)
            {
                Resources curRobotPrice = user.Shop.GetPrice(currentRobotRef.Get(user).Type, 1);
                supplement = string.Format(" ({0} - {1})", upgradeCost.GoldMoney, curRobotPrice.GoldMoney);
                upgradeCost = Resources.Substract(upgradeCost, curRobotPrice);
                missingResources = Resources.Substract(upgradeCost, user.Resources.Raw);
            }
            else
            {
                missingResources = sceneObject.Buyable.MissingResources;
            }

            var missingAdditionalResources = new AdditionalResources(sceneObject.Buyable.MissingConstructionBlocks);
            Price.Set(user, upgradeCost, supplement, missingResources, 0, additionalResources, missingAdditionalResources);
            // The instant price is only written when instant upgrade is available; otherwise
            // InstantPrice keeps its earlier contents. Both prices share the same additional
            // resources and missing construction blocks.
            if (BuildingInfoHelper.IsInstantUpgradeAvailable(user, sceneObject))
            {
                Resources instantHardPrice = user.Shop.GetInstantPrice(sceneObject.Type, sceneObject.NextLevel);
                InstantPrice.Set(user, instantHardPrice, string.Empty, sceneObject.Buyable.MissingResourceForInstantBuying, 0, additionalResources, missingAdditionalResources);
            }
        }
    }
}
