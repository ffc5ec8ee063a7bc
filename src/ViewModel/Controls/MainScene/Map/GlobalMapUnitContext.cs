using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	/// <summary>
	/// A unit moving on the global map: where it goes from and to, what it carries and why (the
	/// static state), and how far along and in which direction it is (the dynamic state).
	/// </summary>
	public class GlobalMapUnitContext : GlobalMapItemContext, ISettableContext<Unit>, IKeyAdapter
	{
		public enum UnitType
		{
			Robbery,
			Intelligence,
			Reinforcement,
			Caravan,
			Return
		}

		public enum MapTargetType
		{
			You,
			OtherUser,
			Location,
			RaidLocation,
			Tower
		}

		public class UnitStaticState
		{
			public MapPosStruct FromMapPos;
			public MapPosStruct ToMapPos;
			public TroopsOrderId TroopsOrderId;
			public Troops Troops;
			public UnitType UnitType;
			public MapTargetType TargetType;
			public bool IsAttacking;
			public bool IsStoryMission;
			public bool IsDefensiveRaidLocation;
			public RaidLocationTypeId RaidLocationTypeId;
			public int MineKindId;
			public int UserSectorSkin;
			public int OtherUserSectorSkin;
		}

		public class UnitDynamicState
		{
			public bool IsForwardDirection;
			public int Level;
			public bool IsDestroyedRaidLocation;
		}

		public readonly Property<UnitStaticState> CurrentStaticState = new Property<UnitStaticState>();
		public readonly Property<UnitDynamicState> CurrentDynamicState = new Property<UnitDynamicState>();

		/// <summary>
		/// Asks the unit's view to show its details, with the menu on the left or the right side.
		/// </summary>
		public event Action<bool> ShowInfo;

		private Unit _unit;

		public long UnitId
		{
			get { return _unit == null ? -1 : _unit.UnitId; }
		}

		public long Key
		{
			get { return UnitId; }
		}

		public long OwnerUserId
		{
			get { return _unit == null ? -1 : _unit.OwnerUserId; }
		}

		/// <summary>
		/// The target user, or minus the location id when the target is a location.
		/// </summary>
		public long TargetId
		{
			get { return _unit == null ? -1 : _unit.TargetUserId; }
		}

		public MapObjectTypeId TargetTypeId
		{
			get { return _unit == null ? default(MapObjectTypeId) : _unit.TargetTypeId; }
		}

		public void Set(Unit value)
		{
			_unit = value;
			MarkAsDirty();
		}

		public override void OpenMenu()
		{
			AppViewModel.Popups.Open(PopupType.GlobalMapUnitMenuPopup, this);
		}

		public void OnShowInfo(bool left)
		{
			if (ShowInfo != null)
				ShowInfo(left);
		}

		/// <summary>
		/// Moves the map to where the unit is heading.
		/// </summary>
		public void OnShowTarget()
		{
			AppViewModel.MainScene.Context.GlobalMap.SetPosition(CurrentStaticState.Value.ToMapPos);
		}

		/// <summary>
		/// Moves the map to the sector the unit came from.
		/// </summary>
		public void OnShowEnemy()
		{
			AppViewModel.MainScene.Context.GlobalMap.SetPosition(CurrentStaticState.Value.FromMapPos);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			if (_unit == null) return;

			var payload = _unit.TroopsPayload;
			var order = payload == null ? TroopsOrderId.None : payload.Order;
			var forward = _unit.StateMovingBack == null;
			var raid = _unit.TargetTypeId == MapObjectTypeId.RaidLocation;

			CurrentStaticState.Set(new UnitStaticState
			{
				FromMapPos = UserPosition(_unit.OwnerUserId),
				ToMapPos = TargetPosition(),
				TroopsOrderId = order,
				Troops = payload == null ? null : payload.Troops,
				UnitType = GetUnitType(order, forward),
				TargetType = _unit.TargetUserId == AppModel.UserId ? MapTargetType.You
					: raid ? MapTargetType.RaidLocation
					: _unit.TargetIsLocation ? (IsTowerTarget() ? MapTargetType.Tower : MapTargetType.Location)
					: MapTargetType.OtherUser,
				IsAttacking = order == TroopsOrderId.Attack || order == TroopsOrderId.Robbery || order == TroopsOrderId.Occupation
			});
			CurrentDynamicState.Set(new UnitDynamicState
			{
				IsForwardDirection = forward,
				Level = _unit.Progress ?? 0
			});
			Position.Set(forward ? CurrentStaticState.Value.FromMapPos : CurrentStaticState.Value.ToMapPos);
		}

		/// <summary>
		/// A unit on its way back is a return; a unit carrying trade goods is a caravan.
		/// </summary>
		private UnitType GetUnitType(TroopsOrderId order, bool forward)
		{
			if (!forward || order == TroopsOrderId.Return)
				return UnitType.Return;
			if (_unit.TradingPayload != null)
				return UnitType.Caravan;
			if (order == TroopsOrderId.Intelligence)
				return UnitType.Intelligence;
			if (order == TroopsOrderId.Reinforcement || order == TroopsOrderId.Bunker)
				return UnitType.Reinforcement;
			return UnitType.Robbery;
		}

		private bool IsTowerTarget()
		{
			var note = AppModel.LocationNotes[-_unit.TargetUserId];
			return note != null && note.IsTower;
		}

		private static MapPosStruct UserPosition(long userId)
		{
			var note = AppModel.UserNotes[userId];
			return note == null || note.MapPos == null ? new MapPosStruct() : new MapPosStruct(note.MapPos);
		}

		private MapPosStruct TargetPosition()
		{
			if (!_unit.TargetIsLocation)
				return UserPosition(_unit.TargetUserId);
			var note = AppModel.LocationNotes[-_unit.TargetUserId];
			return note == null || note.MapPos == null ? new MapPosStruct() : new MapPosStruct(note.MapPos);
		}
	}
}
