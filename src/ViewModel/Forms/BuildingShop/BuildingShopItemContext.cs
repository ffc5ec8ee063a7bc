/*
 * Fills one building-shop entry from a Data value. Set copies the building type's name,
 * description, id, preview level, level-one defence bonus and lock flag into bindable properties.
 * It keeps the slot id and robot reference so that OnOpenCallback can open the building info form
 * for the same type. For decor-slot types it also checks whether an achievement quest blocks the
 * purchase; if that quest is running and not completed, its progress is shown. SetFake fills
 * placeholder values.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base;


namespace Assets.ViewModel.Forms.BuildingShop
{
	public class BuildingShopItemContext : SimpleContext, IFakeableContext, ISettableContext<BuildingShopItemContext.Data>
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly IntProperty DefenseValue = new IntProperty();
		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly BoolProperty AchievementProgressVisibility = new BoolProperty();
		public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();

		public SceneObjectType Type { get; private set; }

		private int? _slotId;
		private UserRef<SceneObject> _currentSotRef;

		public BuildingShopItemContext()
		{
		}

		public void Set(Data data)
		{
			// A Data without a type leaves Type and every property untouched, so the entry keeps
			// whatever it showed before.
			if (data.Type == null)
			{
				return;
			}

			Type = data.Type;
			Name.Set(data.Type.Name);
			Description.Set(data.Type.Description);
			BuildingTypeId.Set(data.Type.Id);
			Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(data.Type, 0));
			// The defence shown is the bonus of the building's first level; a missing bonus is
			// shown as 0.
			DefenseValue.Set((data.Type.BuildingInfo.GetLevelInfo(1)).DefenceBonusPoints ?? 0);
			_slotId = data.SlotId;
			_currentSotRef = data.CurrentRobotRef;
			IsLocked.Set(data.IsLocked);

			var isStatue = (data.Type.BuildingInfo.SlotKind.HasValue && data.Type.BuildingInfo.SlotKind.Value == SlotKindId.Decor);
			// Progress is hidden first so that an entry reused for a non-decor type does not keep
			// an earlier statue's progress visible.
			AchievementProgressVisibility.Set(false);
			if (isStatue)
			{
				SetStatueProgress();
			}
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(Type, _slotId, _currentSotRef));
		}

		private void SetStatueProgress()
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				AchievementProgressVisibility.Set(false);
				int? questTypeId = null;
				// The requirement comes from the user's buying info for this type. A null list
				// means nothing is missing, and the progress stays hidden.
				var missingObjects = user.Buying.GetBuyingObject(Type).Buyable.MissingObjects;

				if (missingObjects == null)
				{
					return;
				}

				// Only the first missing entry of kind Achievement counts, and its TypeId is used
				// as a quest prototype id.
				var missingAchievement = missingObjects.FirstOrDefault(missingObj => missingObj.RequiredType == RequiredType.Achievement);

				if (missingAchievement != null && user.Quests.GetStateByPrototype(missingAchievement.TypeId) != null)
				{
					questTypeId = missingAchievement.TypeId;
				}

				if (questTypeId.HasValue)
				{
					var state = user.Quests.GetStateByPrototype(questTypeId.Value);
					if (state == null)
						return;
					// A completed quest leaves the progress hidden, since visibility was already
					// reset to false above.
					if (state.StateId == QuestStateId.Completed)
						return;
					StatueProgress.Set(user, state);
					AchievementProgressVisibility.Set(true);
				}
			}
		}

		public void SetFake()
		{
			Name.Set("Name");
			Description.Set("Description");
			DefenseValue.Set(15);
			BuildingTypeId.Set(101);
			IsLocked.Set(true);
		}

		public struct Data
		{
			public SceneObjectType Type;
			public int? SlotId;
			public bool IsLocked;
			public UserRef<SceneObject> CurrentRobotRef;
			public int? ScrollToSceneObjectTypeId;
		}
	}
}
