/*
 * Fills the sale details for the next level of a scene object: construction time, required user
 * level, price with the resources still missing, and the experience that buying it grants. The
 * level index is checked against the type's level infos before any lookup. Experience is read only
 * while the app model is active, inside a user read context that is disposed afterwards.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
    public class TechnologySaleInfoContext : SimpleContext
    {
        public readonly ResourcesContext Price = new ResourcesContext();
        public readonly StringProperty ConstructionSeconds = new StringProperty();
        public readonly Property<int?> RequiredUserLevel = new Property<int?>();
        public readonly Property<int> Experience = new Property<int>();

        public void Set(SceneObject sceneObject)
        {
            SaleableTypeInfo saleableInfo = sceneObject.Type.SaleableInfo;

            var level = sceneObject.NextLevel;
            // A level below zero or above the count of level infos returns early and leaves every
            // property at its previous value.
            if (level < 0 || level > saleableInfo.LevelInfos.Length)
            {
                return;
            }

            var levelInfo = saleableInfo.GetLevelInfo<SaleableLevelInfo>(level);
            // TimeSpan.ToString uses the constant "c" format, so 3725 seconds becomes "01:02:05".
            ConstructionSeconds.Set(TimeSpan.FromSeconds(levelInfo.ConstructionSeconds).ToString());
            RequiredUserLevel.Set(levelInfo.RequiredUserLevel);
            Price.Set(levelInfo.Price, string.Empty, sceneObject.Buyable.MissingResources);

            if (AppModel.IsActive)
            {
                // The read context is disposed when the block ends, even if GetPoints throws.
                using (UserReadContext user = AppModel.ReadUser())
                {
                    Experience.Set(user.Experience.GetPoints(sceneObject, true));
                }
            }
        }
    }
}
