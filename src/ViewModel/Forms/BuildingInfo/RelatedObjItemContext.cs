using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base;
using Assets.ViewModel.Forms.BuildingShop;

namespace Assets.ViewModel.Forms.BuildingInfo
{
	/// <summary>
	/// One building, technology or troop named in a list of required or dependent objects, with
	/// the level it needs and, for strategists, the bonus it gives.
	/// </summary>
	public class RelatedObjItemContext : SimpleContext, ISettableContext<SceneObjectType>, ISettableContext<RelatedObjItemContext.State>, IFakeableContext
	{
		/// <summary>
		/// A missing object, or, without one, the user level required.
		/// </summary>
		public class State
		{
			public RequiredObject RequiredObject;
			public bool ShowSeparator;
			public int RequiredLevel;
		}

		public readonly IntProperty TypeId = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly BoolProperty ShowLevel = new BoolProperty();
		public readonly BoolProperty IsAchievement = new BoolProperty();
		public readonly BoolProperty HideBottomLine = new BoolProperty();
		public readonly StringProperty Bonus = new StringProperty();
		public readonly BoolProperty ShowBonus = new BoolProperty();

		public void Set(SceneObjectType type)
		{
			SetType(type);
			ShowLevel.Set(false);
			IsAchievement.Set(false);
			HideBottomLine.Set(false);
			ShowBonus.Set(false);
		}

		/// <summary>
		/// An achievement requirement names the achievement by its id; any other names the scene
		/// object type at the required level.
		/// </summary>
		public void Set(RequiredObject required, bool hideBottomLine)
		{
			var isAchievement = required.RequiredType == RequiredType.Achievement;
			if (isAchievement)
			{
				TypeId.Set(required.TypeId);
				Name.Set(string.Empty);
			}
			else
				SetType(StaticData.GetObjectType(required.TypeId));
			Level.Set(required.Level);
			ShowLevel.Set(!isAchievement && required.Level > 0);
			IsAchievement.Set(isAchievement);
			HideBottomLine.Set(hideBottomLine);
			ShowBonus.Set(false);
		}

		public void Set(State state)
		{
			if (state.RequiredObject != null)
			{
				Set(state.RequiredObject, !state.ShowSeparator);
				return;
			}
			TypeId.Set(0);
			Name.Set(string.Empty);
			Level.Set(state.RequiredLevel);
			ShowLevel.Set(true);
			IsAchievement.Set(false);
			HideBottomLine.Set(!state.ShowSeparator);
			ShowBonus.Set(false);
		}

		public void Set<TBonus>(SceneObjectType type, TBonus bonus)
		{
			Set(type);
			Bonus.Set(bonus == null ? string.Empty : bonus.ToString());
			ShowBonus.Set(bonus != null);
		}

		public void SetFake()
		{
			TypeId.Set(0);
			Name.Set("Building");
			Level.Set(1);
			ShowLevel.Set(true);
		}

		/// <summary>
		/// Leads the player to a required building: the sector moves to it when it stands there,
		/// otherwise the building shop opens on it with a free slot of its kind. closeForm closes
		/// the open form first.
		/// </summary>
		public static void ShowRequiredBuilding(SceneObjectType building, bool closeForm)
		{
			int? builtSlotId = null;
			int? freeSlotId;
			using (var user = AppModel.ReadUser())
			{
				var built = user.Sector.GetBuildingByType(building.Id);
				if (built != null)
					builtSlotId = built.GraphicsInfo.SlotId;
				freeSlotId = user.Sector.GetTargetSlot(building.Id);
			}

			if (closeForm)
				AppViewModel.Forms.Close();

			if (builtSlotId != null)
			{
				AppViewModel.MainScene.Context.Sector.MoveToSlot(builtSlotId.Value);
				return;
			}

			AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
			{
				SlotId = freeSlotId,
				ScrollToSceneObjectTypeId = building.Id
			});
		}

		private void SetType(SceneObjectType type)
		{
			TypeId.Set(type == null ? 0 : type.Id);
			Name.Set(type == null || type.Name == null ? string.Empty : (string)type.Name);
		}
	}
}
