/*
 * Fills the price panel for building an object or upgrading it to its next level: the time title
 * and duration, the required player level, the price, construction blocks and experience. When an
 * object already in the slot is being replaced, its level-1 price is subtracted from the price
 * shown.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using System;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingSaleInfoContext : SimpleContext
    {
        public readonly StringProperty ConstructionTimeTitle = new StringProperty();
        public readonly StringProperty ConstructionSeconds = new StringProperty();
        public readonly IntProperty RequiredUserLevel = new IntProperty();
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly IntProperty Experience = new IntProperty();
        public readonly BoolProperty IsFree = new BoolProperty();

        /// <summary>
        /// Fills fixed sample values without reading any user data.
        /// </summary>
        public void SetFake()
        {
            ConstructionSeconds.Set(TimeSpan.FromSeconds(4000).ToString());
            RequiredUserLevel.Set(5);
            Price.Set(new Model.Gameplay.Common.Resources(1000, 500, 250, 100, 0, 0));
            Experience.Set(15);
        }

        public void Set(UserReadContext user, SceneObject sceneObject, UserRef<SceneObject> currentRobotRef)
        {
            var sote = sceneObject.Type.SaleableInfo;
            var nextLevel = sceneObject.NextLevel;
            // A next level that is out of range, including a negative one, leaves all values
            // unchanged.
            if (nextLevel < 0 || nextLevel > sote.LevelInfos.Length)
                return;
            var levelInfo = sote.GetLevelInfo(nextLevel);

            var hasLocalStorage = user.Construction.CheckLocalStorage(sceneObject);
            // The upgrade title is used for a level above 0 without local storage, or above 1 with
            // local storage. For example, a level-1 building with local storage still shows the
            // construction title.
            var timeTitleRank = sceneObject.Level != 0 && !hasLocalStorage
                                || sceneObject.Level > 1 && hasLocalStorage
                ? "forms-buildingInfo-saleInfo-upgradeTime"
                : "forms-buildingInfo-saleInfo-construcrionTime";
            ConstructionTimeTitle.SetLocalizedValue(timeTitleRank);

            var storageAmount = TimeSpan.FromSeconds(levelInfo.ConstructionSeconds);
            var immediately = Localizer.Instance.Localize("forms-buildingInfo-immediatelyUpgrade");
            // Zero seconds shows the localized "immediate" text instead of a duration.
            ConstructionSeconds.Set(storageAmount != TimeSpan.Zero
                ? DateFormatHelper.GetDateTimeString(storageAmount, DateFormatModes.Full, false, false)
                : immediately);

            // When no level is required, the previous value stays in place.
            if (levelInfo.RequiredUserLevel != null)
                RequiredUserLevel.Set(levelInfo.RequiredUserLevel.Value);

            // IsFree compares the level info's listed price with zero, while the price shown comes
            // from the shop.
            IsFree.Set(levelInfo.Price.Equals(Model.Gameplay.Common.Resources.Zero));

            var price = user.Shop.GetPrice(sceneObject.Type, sceneObject.NextLevel);
            string field = string.Empty;
            // For example, a price of 500 gold and an old robot price of 200 show " (500 - 200)"
            // next to a price of 300 gold.
            if (!currentRobotRef.IsNull)
            {
                var oldRobotPrice = user.Shop.GetPrice(currentRobotRef.Get(user).Type, 1);
                field = string.Format(" ({0} - {1})", price.GoldMoney, oldRobotPrice.GoldMoney);
                price = Model.Gameplay.Common.Resources.Substract(price, oldRobotPrice);
            }
            Price.Set(price, field);

            // Construction blocks are added only when the block price is positive.
            if(levelInfo.ConstructionBlockPrice > 0)
                Price.SetConstructionBlocks(levelInfo.ConstructionBlockPrice);

            Experience.Set(user.Experience.GetPoints(sceneObject));
        }
    }
}
