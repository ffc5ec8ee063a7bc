/*
 * Drives the clicker shown over a sector building. Each details update works out a clicker kind
 * from the scene object's type id and state, and decides whether the clicker is visible. A click
 * then either collects resources through the sector or sends a repair command. The kind is kept in
 * _clickerType between UpdateDetails and OnClickClicker, so a click acts on whatever the last
 * update computed. Broken buildings also get their own drawing offset.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	public class SectorBuildingClickerContext : SectorBuildingUpgradeableContext
	{
		public readonly BoolProperty IsBroken = new BoolProperty();
		public readonly IntProperty ResourceSlotKindId = new IntProperty();
		public readonly StringProperty ClickerTextValue = new StringProperty();
		public readonly BoolProperty ClickerAnimationTrigger = new BoolProperty();
		public readonly BoolProperty ClickerVisibility = new BoolProperty();
		public readonly IntProperty ClickerIconIndex = new IntProperty();

		private ClickerType _clickerType;

		/// <summary>
		/// The numeric values are written to ClickerIconIndex, so reordering them changes the icon
		/// index the view receives; None (-1) is never written there because properties are
		/// refreshed only for a visible clicker.
		/// </summary>
		protected enum ClickerType
		{
			None = -1,
			ResourceTitanimum = 0,
			ResourceUranium = 1,
			RepairTurrel = 2,
			RepairRobot = 3,
		}

		#region override Context

		protected override void UpdateDetails(UserReadContext user, SceneObject so)
		{
			base.UpdateDetails(user, so);

			IsBroken.Set(so.BuildingInfo.Broken);
			ClickerAnimationTrigger.Set(false);
			SetClickerVisibility(user, so);
		}

		private void SetClickerVisibility(UserReadContext user, SceneObject so)
		{
			_clickerType = GetClickerIconIndex(so);
			if (_clickerType == ClickerType.None)
			{
				ClickerVisibility.Set(false);
				return;
			}
			var isVisible = false;
			// Resource clickers ask the sector whether the building can be clicked; repair
			// clickers need a breakable type, a broken building and no construction in progress.
			switch (_clickerType)
			{
				case ClickerType.ResourceTitanimum:
				case ClickerType.ResourceUranium:
					isVisible = GetResourceBuildingsVisible(user, so);
					break;
				case ClickerType.RepairTurrel:
				case ClickerType.RepairRobot:
					isVisible = so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken && !so.ConstructionInfo.IsInProgress;
					break;
			}
			ClickerVisibility.Set(isVisible);
			if (!ClickerVisibility)
			{
				return;
			}
			RefreshProperties(so);
		}

		protected bool GetResourceBuildingsVisible(UserReadContext user, SceneObject so)
		{
			return user.Sector.CanClickResourceBuilding(so);
		}

		protected virtual void RefreshProperties(SceneObject so)
		{
			ResourceSlotKindId.Set(GetResourceSlotIntKindId(_slot.KindId));
			ClickerIconIndex.Set((int) _clickerType);
		}

		/// <summary>
		/// Type ids 102 and 104 give the uranium and titanium clickers, and 122, 123 and 800 give
		/// RepairTurrel. Any other building with a breakable type gets RepairRobot, and
		/// non-buildings or unbreakable types get None.
		/// </summary>
		protected ClickerType GetClickerIconIndex(SceneObject so)
		{
			if (!so.IsBuilding)
			{
				return ClickerType.None;
			}
			switch (so.TypeId)
			{
				case 102:
					return ClickerType.ResourceUranium;

				case 104:
					return ClickerType.ResourceTitanimum;

				case 122:
				case 123:
				case 800:
					return ClickerType.RepairTurrel;

				default:
					{
						if (so.Type.BuildingInfo.CanBeBroken)
						{
							return ClickerType.RepairRobot;
						}
					}
					break;
			}

			return ClickerType.None;
		}

		protected override SectorSlotPos GetBuildingOffset(SceneObject so)
		{
			// For a broken building the offset comes from the current level's broken offsets, with
			// a missing X or Y taken as 0.
			if (!so.BuildingInfo.Broken)
			{
				return base.GetBuildingOffset(so);
			}
			var levelInfo = so.Type.GraphicsInfo.GetLevelInfo(so.Level);
			return new SectorSlotPos(levelInfo.BrokenOffsetX ?? 0, levelInfo.BrokenOffsetY ?? 0);
		}

		private int GetResourceSlotIntKindId(SlotKindId slotKindId)
		{
			// Titanium maps to 0, uranium to 1 and credits to 2; any other kind also yields 0.
			switch (slotKindId)
			{
				case SlotKindId.ResourceTitanium:
					return 0;
				case SlotKindId.ResourceUranium:
					return 1;
				case SlotKindId.ResourceCredits:
					return 2;
				default:
					return 0;
			}
		}

		#endregion

		#region viewmodel interface

		public void OnClickClicker()
		{
			switch (_clickerType)
			{
				case ClickerType.None:
					return;
				case ClickerType.ResourceTitanimum:
				case ClickerType.ResourceUranium:
					AppViewModel.WaitingView.DoClickerAction(CollectClickerResources);
					break;
				case ClickerType.RepairTurrel:
				case ClickerType.RepairRobot:
					RepairBuilding();
					break;
			}
		}

		#endregion

		private void CollectClickerResources()
		{
			if (!_buildingId.HasValue || _building.IsNull)
			{
				return;
			}
			using (var user = AppModel.EditUser())
			{
				var building = _building.Get(user);
				// The building is re-read under an edit context, and the click is dropped if the
				// slot now holds a different building than the one tracked.
				if (building.Id != _buildingId.Value)
				{
					return;
				}

				ClickerAnimationTrigger.Set(false);
				Resources resources;
				var success = user.Sector.TryClickResourceBuilding(building, out resources);
				// Example: a click yielding 25 shows "+25" and hides the clicker. A successful
				// click yielding 0 or null shows the storage-full text and keeps the clicker
				// visible. A failed click leaves the text as it was but still plays the animation.
				if (success && resources != null && (int) resources.GetAny() != 0)
				{
					ClickerTextValue.Set(string.Format("+{0}", (int) resources.GetAny()));
					ClickerVisibility.Set(false);
				}
				else if (success)
				{
					ClickerTextValue.SetLocalizedValue("forms-sectorResBuildingClicker-storageIsFull");
				}
				ClickerAnimationTrigger.Set(true);
			}
		}

		private void RepairBuilding()
		{
			// The clicker is hidden before the command runs; if it is cancelled or fails,
			// MarkAsDirty lets the next refresh recompute visibility from the building state.
			ClickerAnimationTrigger.Set(false);
			ClickerVisibility.Set(false);
			ClickerAnimationTrigger.Set(true);
			new RepairBuildingCmd(_building).IfCancelledOrError(cmd => MarkAsDirty()).Execute();
		}
	}
}
