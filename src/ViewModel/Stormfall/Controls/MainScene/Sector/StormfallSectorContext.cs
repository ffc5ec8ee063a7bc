/*
 * Drives the Stormfall sector view by binding six preset building contexts to the slots their
 * buildings occupy and putting every remaining slot into Buildings. MoveToBuilding and MoveToSlot
 * record a target slot and position and mark the context dirty. Refresh then calls MoveToPosition,
 * and OnSectorMoveFinished selects the building at the recorded slot and clears the target.
 * Selectors are hidden when a move starts or when the Ground layer is turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Forms.Dragon;


namespace Assets.ViewModel.Stormfall.Controls.MainScene.Sector
{
	public class StormfallSectorContext : SectorContext
	{
		/// <summary>
		/// Maps a building type id to the fixed context that shows it; its values are merged with
		/// Buildings in every sector-wide lookup.
		/// </summary>
		private readonly Dictionary<int, StormfallSectorBuildingContext> _presetBuildingsTypeIds;

		public readonly StormfallSectorBuildingContext CommandCenter = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
		public readonly StormfallSectorBuildingContext Gate = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Leveled);
		public readonly StormfallSectorBuildingContext Hospital = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
		public readonly StormfallSectorBuildingContext Bunker = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);
		public readonly StormfallSectorBuildingContext Embassy = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Default);
		public readonly StormfallSectorBuildingContext ResearchCenter = new StormfallSectorBuildingContext(SectorBuildingContext.SectorBuildingContextType.Upgradeable);

		public readonly Collection<StormfallSectorBuildingContext> Buildings = new Collection<StormfallSectorBuildingContext>();
		public readonly BoolProperty HasDragonBuilding = new BoolProperty();

		public StormfallSectorContext()
		{
			_presetBuildingsTypeIds = new Dictionary<int, StormfallSectorBuildingContext>
			{
				{ 110, CommandCenter },
				{ 202, Gate },
				{ 152, Hospital },
				{ 150, Bunker },
				{ 101, Embassy },
				{ 127, ResearchCenter },
			};
		}

		/// <summary>
		/// Pending move target; -1 for the ids and null for the position mean no move is waiting.
		/// </summary>
		private int _moveToSlotId = -1;
		private long _moveToBuildingId = -1;
		private SectorSlotPos? _moveToPosition;

		protected override void Initialize(UserReadContext user)
		{
			base.Initialize(user);

			// Lets the context drop the pending slot and all selections when the Ground layer is
			// switched off.
			AppViewModel.Layers.LayerEnableChanged += HideAllPointers;

			// Slots taken by preset buildings are left out of Buildings, so such a slot is not
			// shown by two contexts.
			var usedSlots = RefreshPresetBuildings(user);
			var emptySlots = StaticData.Current.SlotData.Slots.Where(slot => usedSlots.TrueForAll(uS => uS != slot.Id));
			Buildings.Set(emptySlots);

			HasDragonBuilding.Set(IsDragonBuildingOnSector(user));
		}

		protected override void Refresh(UserReadContext user)
		{
			// The position stays set until MoveToPosition returns true, so a move that cannot be
			// done yet is tried again on a later refresh.
			if (_moveToPosition.HasValue && MoveToPosition(_moveToPosition.Value, _moveToSlotId))
				_moveToPosition = null;
			HasDragonBuilding.Set(IsDragonBuildingOnSector(user));
		}

		private bool IsDragonBuildingOnSector(UserReadContext user)
		{
			foreach (SceneObject so in user.Sector.Buildings)
			{
				if (so != null && so.TypeId == 1000)
				{
					return true;
				}
			}
			return false;
		}

		private List<int> RefreshPresetBuildings(UserReadContext user)
		{
			var usedSlots = new List<int>();
			foreach (KeyValuePair<int, StormfallSectorBuildingContext> o in _presetBuildingsTypeIds)
			{
				SceneObject so = user.Sector.GetBuildingByType(o.Key);
				if (so == null)
					continue;
				// The slot comes from the scene object's graphics slot id; its id is collected so
				// Initialize can exclude it.
				SlotInfo slot = StaticData.Current.SlotData.Slots.First(s => s.Id == so.GraphicsInfo.SlotId);
				if (slot == null)
					continue;
				o.Value.Set(slot);
				usedSlots.Add(slot.Id);
			}
			return usedSlots;
		}

		protected override SectorBuildingContext GetTargetBuildingBySceneObject(long soId)
		{
			// SingleOrDefault gives null when no free-slot or preset context holds the building
			// and throws if two contexts do.
			StormfallSectorBuildingContext[] buildings = Buildings.Union(_presetBuildingsTypeIds.Values).ToArray();

			return buildings.SingleOrDefault(b => b.Context.Value.Building.Value != null && b.Context.Value.Building.Value.BuildingId == soId);
		}
		
		protected override SectorBuildingContext GetTargetBuildingBySlot(int slotId)
		{
			return Buildings.Union(_presetBuildingsTypeIds.Values).SingleOrDefault(b => b.Context.Value.Slot.Value != null && b.Context.Value.Slot.Value.SlotId == slotId);
		}

		protected override IEnumerable<SectorBuildingContext> GetBuildings()
		{
			return Buildings.Union(_presetBuildingsTypeIds.Values).Cast<SectorBuildingContext>();
		}
		
		public override void MoveToBuilding(long soId)
		{
			SectorBuildingContext building = GetTargetBuildingBySceneObject(soId);
			if (building == null)
				return;
			// The scene object id is kept as a fallback for OnSectorMoveFinished if the slot
			// lookup later finds nothing.
			_moveToBuildingId = soId;
			_moveToSlotId = building.Context.Value.Slot.Value.SlotId;
			_moveToPosition = building.Context.Value.Slot.Value.PositionOnSector;
			MarkAsDirty();
		}

		public override void MoveToSlot(int slotId)
		{
			SectorBuildingContext building = GetTargetBuildingBySlot(slotId);
			if (building != null)
			{
				_moveToSlotId = building.Context.Value.Slot.Value.SlotId;
				_moveToPosition = building.Context.Value.Slot.Value.PositionOnSector;
				MarkAsDirty();
			}
		}

		private void HideAllPointers(LayerId layerId, bool isActive)
		{
			// Only switching the Ground layer off cancels the pending selection; other layers and
			// enabling Ground are ignored.
			if (layerId == LayerId.Ground && isActive == false)
			{
				_moveToSlotId = -1;
				HideAllSelectors();
			}
		}

		public override void OnSectorMoveFinished()
		{
			// Without a pending slot nothing is selected, e.g. after Ground was turned off
			// mid-move.
			if (_moveToSlotId == -1)
			{
				return;
			}
			SectorBuildingContext target = GetTargetBuildingBySlot(_moveToSlotId);
			// Falls back to the recorded scene object id when no context owns the slot any more.
			target = target ?? GetTargetBuildingBySceneObject(_moveToBuildingId);
			if (target != null)
			{
				target.Context.Value.ToggleSelection(true);
			}
			// Both ids are reset even when no target was found, so the next finished move selects
			// nothing unless a new target is set.
			_moveToSlotId = -1;
			_moveToBuildingId = -1;
		}

		public override void OnSectorMoveStarted()
		{
			HideAllSelectors();
		}

		public override void HideAllSelectors()
		{
			foreach (SectorBuildingContext building in GetBuildings())
			{
				if (building.Context.Value != null)
				{
					building.Context.Value.ToggleSelection(false);
				}
			}
		}

		protected void DragonCaveClick()
		{
			AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.Info));
		}
	}

	
}
