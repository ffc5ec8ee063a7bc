/*
 * Draws a unit moving on the global map as a rotated line between its start and target points,
 * with an animated sprite. Bind subscribes to the context's static and dynamic state and redraws
 * at once. Each redraw scales both ends (300 per map cell plus an offset chosen by target type),
 * then sets the line's colour, width, angle and midpoint, and picks which child sprite the
 * Demultiplexer shows. Nothing is redrawn while either state value is null. ShowInfo scrolls the
 * map to one end of the route, chosen from the movement direction and the left flag, then asks the
 * context to open its menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Scripts.Model;
using Assets.Scripts.Model.Gameplay;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;
using Assets.Views.Controls.Helpers;
using Assets.ViewModel.Common.Timers;
using Assets.Model.Gameplay.Common.Accumulator;
namespace Assets.Views.Controls.MainScene.Map.Units
{
	/// <summary>
	/// Вьюшка игровых юнитов 
	/// </summary>
	public class GlobalMapUnitView : GlobalMapItemView<GlobalMapUnitContext>
	{
		#region Fields

		/// <summary>
		/// Set by ShowInfo and compared with IsForwardDirection in TargetPosition to decide which
		/// end of the route is scrolled to.
		/// </summary>
		protected bool IsLeftMenuOpened = false;

		#endregion

		#region Unity fields

		/// <summary>
		/// Every widget here is recoloured on each redraw through GetLineColor; the list may be
		/// null or empty.
		/// </summary>
		public List<UIWidget> LineTexture;
		public UIWidget Line;
		public GameObject UnitSprite;
		public UISlider Slider;
		/// <summary>
		/// GetLineColor reads indexes 0 to 4, so the list needs at least five colours.
		/// </summary>
		public ColorList ColorList;

		public UIWidget LeftButton, RightButton;

		#endregion

		#region Properties

		protected override Boolean ChangeTitleAlfaByZoom
		{
			get
			{
				return false;
			}
		}

		#endregion

		protected MapPosStruct ModifiedFromPos;
		protected MapPosStruct ModifiedToPos;

		/// <summary>
		/// Returns FromMapPos when the left flag equals IsForwardDirection, else ToMapPos; e.g.
		/// forward with left false gives ToMapPos, forward with left true gives FromMapPos. The
		/// result is in unscaled map cells, not the modified positions.
		/// </summary>
		public MapPosStruct TargetPosition
		{
			get
			{
				GlobalMapUnitContext.UnitDynamicState currentDynamicState = Context.CurrentDynamicState.Value;

				return currentDynamicState.IsForwardDirection == IsLeftMenuOpened
					                       ? Context.CurrentStaticState.Value.FromMapPos
					                       : Context.CurrentStaticState.Value.ToMapPos;
			}
		}

		protected override void Bind()
		{
			if (Context == null)
			{
				Debug.LogWarning("GlobalMapUnitBinding.Bind - context is null");
				return;
			}

			Context.CurrentStaticState.OnChange += OnChange;
			Context.CurrentDynamicState.OnChange += OnChange;
			Context.ShowInfo += ShowInfo;

			// Redraws right after subscribing so the view matches state that was set before
			// binding.
			OnChange();
		}

		protected override void Unbind()
		{
			if (Context == null)
			{
				return;
			}

			// Must remove exactly the three handlers Bind added, or state changes would keep
			// redrawing a detached view.
			Context.CurrentStaticState.OnChange -= OnChange;
			Context.CurrentDynamicState.OnChange -= OnChange;
			Context.ShowInfo -= ShowInfo;
		}
		
		protected void OnChange()
		{
			// Either state may not be set yet; returning here keeps the redraw from reading null
			// values.
			if (Context == null
				|| Context.CurrentStaticState.Value == null
				|| Context.CurrentDynamicState.Value == null)
			{
				return;
			}

			OnDynamicStateChange();
		}

		/// <summary>
		/// Redraws the whole unit from both states, not only the dynamic one.
		/// </summary>
		private void OnDynamicStateChange()
		{
			GlobalMapUnitContext.UnitStaticState currentStaticState = Context.CurrentStaticState.Value;
			Boolean realForwardDirection = Context.CurrentDynamicState.Value.IsForwardDirection;

			if (LineTexture != null && LineTexture.Count > 0)
			{
				foreach (UIWidget tex in LineTexture)
				{
					tex.color = GetLineColor(tex.color, realForwardDirection);
				}

			}

			MapPosStruct fromPos = currentStaticState.FromMapPos;
			MapPosStruct toPos = currentStaticState.ToMapPos;

			// Origin and destination offsets follow different rules per target type; see
			// GetFromOffset and GetToOffset.
			Vector2 fromOffset = GetFromOffset(fromPos);
			Vector2 toOffset = GetToOffset(toPos);

			ModifiedFromPos = GetModifiedPosition(fromPos, fromOffset);
			ModifiedToPos = GetModifiedPosition(toPos, toOffset);

			// Truncated to int because the widget width is an integer.
			var dis = (int) GetLineWidth(ModifiedFromPos,ModifiedToPos);
			var angle = (float) GetLineAngle(ModifiedFromPos, ModifiedToPos);

			Main.localPosition = GetMiddlePosition(ModifiedFromPos, ModifiedToPos, realForwardDirection, angle);
			// A unit moving backward gets its line turned a further 180 degrees so it points the
			// other way.
			Line.transform.localEulerAngles = new Vector3(0,0,angle + (Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180));
			Line.width = dis;

			SelectAnimation(-angle);
		}

		/// <summary>
		/// Index priority: -1 when the target is You, 0 for Intelligence orders, 5 for caravans,
		/// otherwise the strongest troop type decides. The chosen child is then turned about the Y
		/// axis by the angle, plus 180 when moving backward.
		/// </summary>
		private void SelectAnimation(float angle)
		{
			var dem = UnitSprite.GetComponent<Demultiplexer>();
			var static_state = Context.CurrentStaticState.Value;

			if (static_state.TargetType == GlobalMapUnitContext.MapTargetType.You)
			{
				dem.Index = -1;
			}
			else if (static_state.TroopsOrderId == TroopsOrderId.Intelligence)
			{
				dem.Index = 0;
			}
			else if (static_state.UnitType == GlobalMapUnitContext.UnitType.Caravan)
			{
				dem.Index = 5;
			}
			else
			{
				SetAnimation(dem);
			}

			GameObject sprite = dem.Selected;
			// Selected can be null; the rotation is then skipped.
			if (sprite != null)
			{
				sprite.transform.localEulerAngles = new Vector3(0, angle + (Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180), 0);
			}
		}

		/// <summary>
		/// Only Robbery, Occupation, Reinforcement and Return are accepted; any other order throws
		/// out of the redraw. With no troops, or no group holding the strongest type id, the
		/// Demultiplexer index is left as it was.
		/// </summary>
		private void SetAnimation(Demultiplexer dem)
		{
			GlobalMapUnitContext.UnitStaticState static_state = Context.CurrentStaticState.Value;

			if (static_state.TroopsOrderId != TroopsOrderId.Robbery && 
				static_state.TroopsOrderId != TroopsOrderId.Occupation &&
				static_state.TroopsOrderId != TroopsOrderId.Reinforcement &&
				static_state.TroopsOrderId != TroopsOrderId.Return)
			{
				throw new InvalidOperationException("Wrong TroopsOrderId : " + static_state.TroopsOrderId);
			}

			var res = Context.CurrentStaticState.Value.Troops.CountByType;
			// Nullable so the first entry seeds the running maximum.
			KeyValuePair<int, long>? maxPowerTroops = null;

			foreach (var e in res)
			{
				if (maxPowerTroops == null)
				{
					maxPowerTroops = e;	
				}
				else
				{
					maxPowerTroops = SelectMaxPowerTroop(e, maxPowerTroops.Value, static_state.TroopsOrderId);
				}
			}
			if (!maxPowerTroops.HasValue)
			{
				return;
			}

			foreach (var e in UnitAnimationsGroups.Groups)
			{
				// The first group whose Ids contain the strongest type id wins, so group order in
				// Groups settles overlaps.
				if (e.Value.Ids.Where(i => i == maxPowerTroops.Value.Key).AotAny())
				{
					dem.Index = (Int32)e.Key;
					break;
				}
			}
		}

		/// <summary>
		/// Compares two (type id, count) pairs by level 1 stats: attack times count for Robbery and
		/// Occupation, average defence times count for Reinforcement and Return. E.g. attack 10
		/// with 5 units gives 50 against 8 with 7 giving 56, so second wins; ties also return
		/// second, other orders return first.
		/// </summary>
		private KeyValuePair<Int32, Int64> SelectMaxPowerTroop(KeyValuePair<Int32, Int64> first, KeyValuePair<Int32, Int64> second, TroopsOrderId order)
		{
			SceneObjectType firstST = StaticData.GetObjectType(first.Key);
			SceneObjectType secondST = StaticData.GetObjectType(second.Key);

			TroopsLevelInfo firstTLI = firstST.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
			TroopsLevelInfo secondTLI = secondST.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);

			switch (order)
			{
				case TroopsOrderId.Robbery:
				case TroopsOrderId.Occupation:
					return firstTLI.BattleParameters.Attack * first.Value > secondTLI.BattleParameters.Attack*second.Value ? first : second;

				case TroopsOrderId.Reinforcement:
				case TroopsOrderId.Return:
					return GetAverage(firstTLI) * first.Value > GetAverage(secondTLI) * second.Value ? first : second;
			}

			return first;
		}

		/// <summary>
		/// Mean of the Defense values; an empty list gives 0/0, which is NaN, and a NaN product
		/// makes the caller's comparison false so the other pair wins.
		/// </summary>
		private Double GetAverage(TroopsLevelInfo info)
		{
			Double general = 0;

			foreach (DefenseItem item in info.BattleParameters.Defense)
			{
				general += item.Defense;
			}

			return general / info.BattleParameters.Defense.Count;
		}

		/// <summary>
		/// Converts cells to scene units at 300 per cell plus the offset; e.g. X 2 with offset 40.7
		/// gives 640.7, truncated to 640.
		/// </summary>
		protected MapPosStruct GetModifiedPosition(MapPosStruct pos, Vector2 offset)
		{
			return new MapPosStruct((Int32)(pos.X * 300 + offset.x), (Int32)(pos.Y * 300 + offset.y));
		}

		protected Double GetLineWidth(MapPosStruct first, MapPosStruct second)
		{
			return UnitWrapperReadOnly.GetDistance(first, second);
		}

		/// <summary>
		/// Atan2 of the difference, in degrees from -180 to 180; e.g. from (0,0) to (0,100) gives
		/// 90.
		/// </summary>
		protected Double GetLineAngle(MapPosStruct first, MapPosStruct second)
		{
			var dir = new MapPosStructFloat(second.X - first.X, second.Y - first.Y);
			
			var rad = Math.Atan2(dir.Y, dir.X);

			return  (rad * 180) / Math.PI;
		}

		/// <summary>
		/// Backward lines always take Colors[3], the same as Return units; a unit type not listed
		/// keeps the current colour.
		/// </summary>
		protected Color GetLineColor(Color currentColor, Boolean forwardDirection)
		{
			if (!forwardDirection)
			{
				return ColorList.Colors[3];
			}

			switch (Context.CurrentStaticState.Value.UnitType)
			{
				case GlobalMapUnitContext.UnitType.Robbery:
					return ColorList.Colors[0];

				case GlobalMapUnitContext.UnitType.Intelligence:
					return ColorList.Colors[2];

				case GlobalMapUnitContext.UnitType.Reinforcement:
					return ColorList.Colors[1];

				case GlobalMapUnitContext.UnitType.Caravan:
					return ColorList.Colors[4];
				case GlobalMapUnitContext.UnitType.Return:
					return ColorList.Colors[3];
			}

			return currentColor;
		}

		/// <summary>
		/// The origin uses the user's sector skin for Location, RaidLocation, Tower and OtherUser
		/// targets, and the other user's skin when the target is You; any other target type throws.
		/// </summary>
		protected Vector2 GetFromOffset(MapPosStruct pos)
		{
			GlobalMapUnitContext.UnitStaticState state = Context.CurrentStaticState.Value;

			switch (state.TargetType)
			{
				case GlobalMapUnitContext.MapTargetType.Location:
				case GlobalMapUnitContext.MapTargetType.RaidLocation:
				case GlobalMapUnitContext.MapTargetType.Tower:
				case GlobalMapUnitContext.MapTargetType.OtherUser:	
					return GlobalMapUtils.GetSectorOffset(pos, state.UserSectorSkin);

				case GlobalMapUnitContext.MapTargetType.You:
					return GlobalMapUtils.GetSectorOffset(pos, state.OtherUserSectorSkin);

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The destination offset depends on the target kind: Tower uses the dynamic level,
		/// RaidLocation the destroyed flag and mission data, and the two sector cases swap skins
		/// relative to GetFromOffset.
		/// </summary>
		protected Vector2 GetToOffset(MapPosStruct pos)
		{
			GlobalMapUnitContext.UnitStaticState static_state = Context.CurrentStaticState.Value;
			GlobalMapUnitContext.UnitDynamicState dyn_state = Context.CurrentDynamicState.Value;

			switch (static_state.TargetType)
			{
				case GlobalMapUnitContext.MapTargetType.Tower:
					return GlobalMapUtils.GetTowerOffset(pos, dyn_state.Level);

				case GlobalMapUnitContext.MapTargetType.Location:
					return GlobalMapUtils.GetLocationOffset(pos, static_state.MineKindId);
				
				case GlobalMapUnitContext.MapTargetType.RaidLocation:
					return GlobalMapUtils.GetRaidLocationOffset(pos, dyn_state.IsDestroyedRaidLocation, (Int32)static_state.RaidLocationTypeId, static_state.IsStoryMission, static_state.IsAttacking);
				
				case GlobalMapUnitContext.MapTargetType.OtherUser:
					return GlobalMapUtils.GetSectorOffset(pos, static_state.OtherUserSectorSkin);

				case GlobalMapUnitContext.MapTargetType.You:
					return GlobalMapUtils.GetSectorOffset(pos, static_state.UserSectorSkin);
				
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Average of both ends; when moving backward, Line.height times sin and cos of the angle
		/// is subtracted from X and Y. E.g. angle 0 leaves X unchanged and lowers Y by Line.height.
		/// </summary>
		public Vector3 GetMiddlePosition(MapPosStruct pos1, MapPosStruct pos2, Boolean forwardDirection, Single angle)
		{
			MapPosStruct retval = (pos1 + pos2)/2f;

			return new Vector3(
				retval.X - (forwardDirection ? 0 : (Single)(Line.height * Math.Sin(angle * Math.PI / 180))),
				retval.Y - (forwardDirection ? 0 : (Single)(Line.height * Math.Cos(angle * Math.PI / 180))),
				0);
		}

		/******************************************************************************************\
		                                       скроллинг по клику на Info
		\******************************************************************************************/
		public void ShowInfo(Boolean left)
		{
			// Must be set before TargetPosition is read, since it picks which end is scrolled to.
			IsLeftMenuOpened = left;

			// Uses the same 300 per cell factor as GetModifiedPosition.
			Vector3 position = GlobalMapScrollViewController.MapPosToScrollViewPosition(TargetPosition,
			                                                                            300);

			Controller.MoveScrollViewToPos(position, Vector3.zero);
			CallbackToggle();
		}

		protected void CallbackToggle()
		{
			Context.OpenMenu();
		}
	}
}
