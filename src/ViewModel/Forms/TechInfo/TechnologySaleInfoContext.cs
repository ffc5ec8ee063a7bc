/*
 * Fills the sale details shown for a scene object's next level: its price with missing resources,
 * its construction time, the required user level and the experience the upgrade gives.
 */
using System;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Controls;
using Assets.Model;

namespace Assets.ViewModel.Forms.TechInfo
{
	public class TechnologySaleInfoContext : SimpleContext
	{
		public readonly ResourcesContext Price = new ResourcesContext();
		public readonly StringProperty ConstructionSeconds = new StringProperty();
		public readonly Property<int?> RequiredUserLevel = new Property<int?>();
		public readonly Property<int> Experience = new Property<int>();

		public void Set(SceneObject sceneObject)
		{
			var saleableTypeInfo = sceneObject.Type.SaleableInfo;
			var nextLevel = sceneObject.NextLevel;
			// A next level outside the range from 0 to the level info count leaves every property
			// with its previous values.
			if (nextLevel < 0 || nextLevel > saleableTypeInfo.LevelInfos.Length)
			{
				return;
			}
			var levelInfo = saleableTypeInfo.GetLevelInfo<SaleableLevelInfo>(nextLevel);
			// The seconds are shown in TimeSpan's default text, so 3725 seconds reads 01:02:05.
			ConstructionSeconds.Set(TimeSpan.FromSeconds(levelInfo.ConstructionSeconds).ToString());
			RequiredUserLevel.Set(levelInfo.RequiredUserLevel);
			Price.Set(levelInfo.Price, string.Empty, sceneObject.Buyable.MissingResources, null);

			// Experience is read only when the app model is active; otherwise it keeps its old
			// value.
			if (AppModel.IsActive)
			{
				using (var user = AppModel.ReadUser())
				{
					Experience.Set(user.Experience.GetPoints(sceneObject, true));
				}
			}
		}
	}
}
