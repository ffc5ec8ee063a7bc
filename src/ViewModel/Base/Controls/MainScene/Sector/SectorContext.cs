/*
 * Defines the slot position and slot description types for the sector and the abstract base
 * context that owns the sector's sound and clicker child contexts. Concrete sectors supply
 * building lookup and camera movement through the abstract members. The base raises
 * OnMoveToPosition for the view and seeds AnimationEnabled from settings at initialization.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using UnityEngine;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
	/// <summary>
	/// Immutable grid coordinate of a slot, built either from static slot data or from raw values.
	/// </summary>
	public struct SectorSlotPos
	{
		public readonly int X;
		public readonly int Y;

		public SectorSlotPos(Model.Gameplay.Static.Data.SlotInfo info)
		{
			X = info.X;
			Y = info.Y;
		}

		public SectorSlotPos(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Gives a readable form for logs: X 3 and Y 5 print as [X = 3, Y = 5].
		/// </summary>
		public override string ToString()
		{
			return string.Format("[X = {0}, Y = {1}]", X, Y);
		}
	}

	public class SectorSlotInfo
	{
		public enum SlotKinds
		{
			Default,
			Decor,
			Robots,
			Turrets,
			Uranium,
			Titanite,
		    Credits
		}

		public int SlotId;
		public string Name;
		public SlotKinds SlotKind;
		public SectorSlotPos PositionOnSector;
		public Model.Gameplay.Static.Data.SlotSize SlotSize;
	}

	public abstract class SectorContext : RefreshableContext
	{
	    public readonly SectorSoundContext SectorSound = new SectorSoundContext();
	    public readonly SectorClickersContext Clickers = new SectorClickersContext();

		public readonly BoolProperty AnimationEnabled = new BoolProperty();

		/// <summary>
		/// Asks the sector view to move the camera to a slot position; the int is the slot id.
		/// </summary>
		public event Action<SectorSlotPos, int> OnMoveToPosition;

		/// <summary>
		/// Returns false when no view listens yet, so the caller can keep the move queued.
		/// </summary>
		protected bool MoveToPosition(SectorSlotPos position, int slotId)
		{
			if (OnMoveToPosition == null)
				return false;
			OnMoveToPosition(position, slotId);
			return true;
		}

		/// <summary>
		/// Subclasses map a scene object id or a slot id to the building context shown there.
		/// </summary>
		protected abstract SectorBuildingContext GetTargetBuildingBySceneObject(long soId);
		protected abstract SectorBuildingContext GetTargetBuildingBySlot(int slotId);

		protected abstract IEnumerable<SectorBuildingContext> GetBuildings();

		public abstract void MoveToBuilding(long soId);
		public abstract void MoveToSlot(int slotId);
		public abstract void OnSectorMoveFinished();
		public abstract void OnSectorMoveStarted();
		public abstract void HideAllSelectors();

		/// <summary>
		/// Enable and Disable reach the IContext members through a cast, giving owners a public way
		/// to switch the context on and off.
		/// </summary>
		public void Enable()
		{
			((IContext) this).Enable();
		}

		public void Disable()
		{
			((IContext) this).Disable();
		}

		protected override void Initialize(UserReadContext user)
		{
			AnimationEnabled.Set(GetAnimationState());
		}

		/// <summary>
		/// Only the Disabled value turns animation off; every other SettingState value counts as
		/// enabled.
		/// </summary>
		protected bool GetAnimationState()
		{
			return AppModel.Settings.AnimationEnabled != SettingState.Disabled;
		}
	}
}
