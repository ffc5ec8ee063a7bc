/*
 * Row view-model for one moving unit, either troops or a trading convoy. Set stores the unit's ids
 * for later use. For trading units it fills the other party's avatar, the direction text and the
 * carried resources; for other units it goes through SetTroopsUnitInfo. It then sets direction,
 * order index, owner and progress. When a location target has no note yet, the registered
 * callbacks are fired so the owner can load locations. OpenTroopsInfo uses the stored ids to open
 * a filtered troops form, or shows a warning instead.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Forms.CommandCenter.MovingUnits;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
	public class MovingUnitItemContext : SimpleContext, ISettableContext2<MovingUnitItemContext.State>
	{
		private long                    _targetId;
		private long                    _ownerId;
		private long                    _unitId;
		private MapObjectTypeId         _targetTypeId;
		private TroopsOrderId           _orderId;
		private UnitOrderId             _unitOrderId;
		private Unit                    _unit;

		/// <summary>
		/// Combined callbacks fired when a mine location note is missing; Set adds the state's
		/// action on each call without removing earlier ones.
		/// </summary>
		private Action _onLoadLocations;

		public readonly AvatarExtendedContext TargetAvatarContext      = new AvatarExtendedContext();
		public readonly UserNoteContext       CurrUser                 = new UserNoteContext();
		public readonly UnitMoveProgressContext       MoveProgress             = new UnitMoveProgressContext();
		public readonly ResourcesContext      TradingResources         = new ResourcesContext();
		public readonly IntProperty           UnitOrderIdIndex         = new IntProperty();
		public readonly IntProperty           DirectionTypeId          = new IntProperty();
		public readonly BoolProperty          IsCurrentUserATartget    = new BoolProperty();
		public readonly StringProperty        DirectionInfoText        = new StringProperty();

		public class State
		{
			public Unit Unit;

			public Action Action;
		}

		public event System.Action OnLoadLocations
		{
			add { _onLoadLocations += value; }
			remove { _onLoadLocations -= value; }
		}

		public void Set(UserReadContext user, State state)
		{
			_unit = state.Unit;
			_ownerId = state.Unit.OwnerUserId;
			_targetId = state.Unit.TargetUserId;
			_targetTypeId = state.Unit.TargetTypeId;
			_unitId = state.Unit.UnitId;
			_unitOrderId = UnitHelper.GetUnitOrderIdIndex(state.Unit);

			_onLoadLocations += state.Action;
			switch (_unitOrderId)
			{
				
				case UnitOrderId.Traiding:
					// The avatar shows the other party: the target when the current user owns the
					// convoy, the owner otherwise.
					bool isOwner = state.Unit.OwnerUserId == AppModel.UserId;
					long targetId = isOwner ? state.Unit.TargetUserId : state.Unit.OwnerUserId;
					UserNote targetUserNote = AppModel.UserNotes[targetId]; ;
					// If that note isn't loaded, Set returns here, and direction, order index,
					// owner and progress are not updated.
					if (targetUserNote == null) return;

					TargetAvatarContext.Set(targetUserNote);
					DirectionInfoText.Set(string.Format(TroopsLocalizationHelper.GetTradingUnitInfoText(user, state.Unit, isOwner), targetUserNote.SectorName));
					TradingResources.Set(state.Unit.TradingPayload.Resources);
					break;

				default:
					// _orderId is only assigned for non-trading units; OpenTroopsInfo returns
					// before reading it for trading units.
					_orderId = state.Unit.TroopsPayload.Order;
					SetTroopsUnitInfo(user, state.Unit, _unitOrderId);
					break;
			}

			// A true result maps to 0 and any other result maps to 1.
			DirectionTypeId.Set(UnitHelper.GetUnitDirectionType(state.Unit) == true ? 0 : 1);
			UnitOrderIdIndex.Set((int)_unitOrderId);
			CurrUser.Set(state.Unit.OwnerUserId);
			MoveProgress.Set(state.Unit);
		    IsCurrentUserATartget.Set(UnitHelper.CheckIfCurrentUserIsATarrget(state.Unit));
        }

		/// <summary>
		/// Same effect as the event, but returns this so calls can be chained.
		/// </summary>
		public MovingUnitItemContext AddOLoadLocationsHandler(Action handler)
		{
			_onLoadLocations = _onLoadLocations + handler;
			return this;
		}

		private LocationNote GetMineLocationInfo(long targetId)
		{
			// Location targets carry negative ids while notes are keyed by the absolute value; for
			// example, target -57 reads note 57.
			LocationNote mineLocationNote = AppModel.LocationNotes[Math.Abs(targetId)];
			if (mineLocationNote != null) return mineLocationNote;

			// Asks the owner to load locations; the caller then returns without setting any text.
			if (_onLoadLocations != null) _onLoadLocations();

			return null;
		}

		public void SetTroopsUnitInfo(UserReadContext user, Unit unit, UnitOrderId unitOrderId)
		{
			if (unit == null || unit.TroopsPayload == null) return;

			string infoText = string.Empty;
			string nameOrType = string.Empty;
			
			switch (unit.TargetTypeId)
			{
				case MapObjectTypeId.UserOrLocation:
					// The sign splits this shared type: zero or positive means a user, negative
					// means a location.
					if (unit.TargetUserId >= 0)
					{
						bool isOwner = unit.OwnerUserId == AppModel.UserId;
						// An id of 0 is treated like the current user's own id, as the home base.
						bool isBase = unit.TargetUserId == AppModel.UserId || unit.TargetUserId == 0;
						long targetId = isOwner ? unit.TargetUserId : unit.OwnerUserId;
						UserNote targetUserNote = AppModel.UserNotes[targetId];                      
						if (targetUserNote == null) return;

						TargetAvatarContext.Set(targetUserNote);
						nameOrType = targetUserNote.SectorName;
						infoText = TroopsLocalizationHelper.GetUserOrderIdTitle(unitOrderId, isOwner, isBase);
					}
					else
					{
						LocationNote mineLocationNote = GetMineLocationInfo(unit.TargetUserId);
						if (mineLocationNote == null) return;

						TargetAvatarContext.Set(mineLocationNote);

						if (mineLocationNote.IsDynamicMine)
						{
							// Dynamic mines are named by their static mine type, or by an empty
							// string if the type is unknown; other locations use the note's name.
							MineType mineType = StaticData.Current.MineData.GetMineType(mineLocationNote.MineInfo.TypeId);
							nameOrType = (mineType != null) ? (string)mineType.TypeName : string.Empty;
						}
						else
						{
							nameOrType = mineLocationNote.Name;
						}

						// Tower is checked before city, and anything else is titled as a mine.
						if (mineLocationNote.IsTower)
							infoText = TroopsLocalizationHelper.GetEmmiterLocationOrderIdTitle(unitOrderId);
						else if (mineLocationNote.IsCity)
							infoText = TroopsLocalizationHelper.GetAllianceCityOrderIdTitle(unitOrderId);
						else
							infoText = TroopsLocalizationHelper.GetMineLocationOrderIdTitle(unitOrderId, mineLocationNote.IsDynamicMine, unit.TroopsPayload.Order);
					}
					break;

				case MapObjectTypeId.RaidLocation:
					RaidLocation raidLocation = user.Raids[unit.TargetUserId];
					if (raidLocation == null) return;
					TargetAvatarContext.Set(raidLocation);
					nameOrType = (string)raidLocation.Type.Name;
					infoText = TroopsLocalizationHelper.GetRaidLocationOrderIdTitle(unitOrderId);
					break;
			}

			// For any other target type both strings stay empty.
			DirectionInfoText.SetWithFormat(infoText, nameOrType);
		}

		public void OpenTroopsInfo()
		{
			// Trading units open nothing.
			if (_unitOrderId == UnitOrderId.Traiding) return;

			// For another user's robbery a warning replaces the form; the text depends on whether
			// the unit is already moving back.
			if (_ownerId != AppModel.UserId && _orderId == TroopsOrderId.Robbery)
			{
				bool movingToHome = _unit.StateMovingBack != null;

				string message = Localizer.Instance.Localize(movingToHome
						? "forms-commandCenter-movingUnitsTab-robberyFromUserSectorWarning"
						: "forms-commandCenter-movingUnitsTab-robberyToUserSectorWarning");

				AppViewModel.Dialogs.OpenMessageBox(
					message,
					DialogResult.Ok,
					false,
					buttonColor: ButtonColor.Red);

				return;
			}
			
			// Filters the form to this unit's moving troops, with the drop-down filter turned off.
			AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = _ownerId,
					TargetId = _targetId,
					UnitId = _unitId,
					MapObjTypeId = _targetTypeId,
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.Moving,
					KindIdfilter = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All,
				},
			    OrderId        = _orderId,
                TurnOnDropDownFilter = false
			});
		}
	}
}
