/*
 * Builds one row of the moving-units list. Set copies a unit's owner, target, order and trading
 * data into bindable properties and keeps the ids that the row's click handlers use later.
 * SetTarget fills the target's avatar, name and type title, depending on whether the target is a
 * user sector, a location or a raid. A location whose note isn't loaded raises OnLoadLocations and
 * leaves the target unset, so handlers must be attached before Set. OnOpenCallback raises OnOpen,
 * and OpenTroopsInfo opens the troops info form unless the row is a trading unit or a foreign
 * robbery.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Popups;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Forms.CommandCenter.MovingUnits
{
	public class MovingUnitItemContext : SimpleContext
	{
		public readonly AvatarExtendedContext TargetAvatarContext = new AvatarExtendedContext();
		public readonly AvatarContext CurrUserAvatarContext = new AvatarContext();
		public readonly UserNoteContext CurrUser = new UserNoteContext();
		public readonly BoolProperty CurrUserAvatarVisibility = new BoolProperty();
		public readonly UnitMoveProgressContext MoveProgress = new UnitMoveProgressContext();
		public readonly IntProperty OrderIdIndex = new IntProperty();
		public readonly StringProperty OrderTitle = new StringProperty();
		public readonly StringProperty TargetTypeTitle = new StringProperty();
		public readonly StringProperty TargetName = new StringProperty();

		public readonly BoolProperty IsReturnOrder = new BoolProperty();

		public readonly ResourcesContext TradingResources = new ResourcesContext();
		public readonly BoolProperty IsTrading = new BoolProperty();

		/// <summary>
		/// Stored by Set and read later by OnOpenCallback and OpenTroopsInfo.
		/// </summary>
		private long _targetId;
		private long _ownerId;
		private long _unitId;
		private MapObjectTypeId _targetTypeId;
		private bool _isTrading;

		/// <summary>
		/// Set changes this only when the unit has a troops payload; otherwise it keeps its earlier
		/// value, which is the enum default on a new item.
		/// </summary>
		private TroopsOrderId _orderId;

		public MovingUnitItemContext()
		{
		}

		/// <summary>
		/// Arguments are owner id, target id and unit id, in that order.
		/// </summary>
		public event Action<long, long, long> OnOpen;
		public event Action OnLoadLocations;

		public void Set(UserReadContext user, Unit unit)
		{
			_ownerId = unit.OwnerUserId;

			_targetId = unit.TargetUserId;

			_targetTypeId = unit.TargetTypeId;

			if (unit.TroopsPayload != null)
			{
				_orderId = unit.TroopsPayload.Order;
			}

			_isTrading = unit.TradingPayload != null;

			IsTrading.Set(_isTrading);

			if (unit.TradingPayload != null)
			{
				TradingResources.Set(
					unit.TradingPayload.Resources, 
					string.Empty, 
					null, 
					null
				);
			}

			_unitId = unit.UnitId;

			OrderIdIndex.Set(UnitHelper.GetUnitOrderIdIndex(unit));

			// The row is a return when the unit moves back and either has target 0 or belongs to
			// the current user. It is also a return whenever the unit belongs to someone else, so
			// a foreign unit heading toward us is flagged true whatever its state.
			IsReturnOrder.Set(
				(unit.StateMovingBack != null && (unit.TargetUserId == 0 || unit.OwnerUserId == AppModel.UserId)) || 
				unit.OwnerUserId != AppModel.UserId
			);

			CurrUser.Set(unit.OwnerUserId);

			SetTarget(user, unit.TargetTypeId, unit);

			string title = TroopsLocalizationHelper.GetMovingUnitOrderIdTitle(unit);

			OrderTitle.SetLocalizedValue(title);
			// Shows the current user's avatar when someone else's unit targets the current user,
			// or when a unit moving back has target id 0.
			CurrUserAvatarVisibility.Set(
				(_ownerId != AppModel.UserId && _targetId == AppModel.UserId) ||
				(unit.StateMovingBack != null && unit.TargetUserId == 0)
				);
			CurrUserAvatarContext.Set(AppModel.UserNotes[AppModel.UserId]);
			MoveProgress.Set(unit);
		}

		/// <summary>
		/// Returns this item so the call can be chained. It has to run before Set, because Set may
		/// raise the event straight away.
		/// </summary>
		public MovingUnitItemContext AddOLoadLocationsHandler(Action handler)
		{
			OnLoadLocations += handler;
			return this;
		}

		private void SetTarget(UserReadContext user, MapObjectTypeId mapObjTypeId, Unit unit)
		{
			var isCurrentTarget = AppModel.UserId == unit.TargetUserId;
			bool isTower = false;
			switch (mapObjTypeId)
			{
				case MapObjectTypeId.UserOrLocation:
					// Ids of zero or above name a user sector. Negative ids name a location keyed
					// by the absolute value, so -7 reads LocationNotes[7].
					if (unit.TargetUserId >= 0)
					{
						// The avatar shows the other party: the owner when someone else sent the
						// unit, otherwise the target.
						UserNote userNote = unit.OwnerUserId != AppModel.UserId ? 
							AppModel.UserNotes[unit.OwnerUserId] : 
							AppModel.UserNotes[unit.TargetUserId];
						
						TargetAvatarContext.Set(userNote);
						TargetName.Set(userNote.SectorName);

						// This name replaces the one set just above. Trading units get the
						// localized target title in front of it, giving "title sector".
						UserNote backTarget = unit.OwnerUserId == AppModel.UserId ?
							AppModel.UserNotes[unit.TargetUserId] :
							AppModel.UserNotes[_ownerId];

						var title = Localizer.Instance.Localize(
							TroopsLocalizationHelper.GetMovingUnitTargetTitle(isCurrentTarget, unit)
						);
						TargetName.Set(
							unit.TradingPayload != null ? 
							string.Format("{0} {1}", title, backTarget.SectorName) : 
							backTarget.SectorName
						);
					}
					else
					{
						LocationNote locationNote = AppModel.LocationNotes[Math.Abs(unit.TargetUserId)];
						// Without the note, the avatar, name and TargetTypeTitle all stay unset,
						// and the row only asks for the locations to be loaded.
						if (locationNote == null)
						{
							if (OnLoadLocations != null)
							{
								OnLoadLocations();
							}
							return;
						}
						
						TargetAvatarContext.Set(locationNote);
						TargetName.Set(locationNote.Name);
						// Passed to the target title lookup below.
						isTower = locationNote.TowerInfo != null;
					}
					break;
				case MapObjectTypeId.RaidLocation:
					RaidLocation raid = user.Raids[unit.TargetUserId];

					// A missing raid also skips the target title.
					if (raid == null)
						return;

					TargetAvatarContext.Set(raid);
					TargetName.Set((string)raid.Type.Name);
					break;
			}


			// Reached only when the target was found. Map object types outside the switch get only
			// this title.
			string targetTitle = Localizer.Instance.Localize(
				TroopsLocalizationHelper.GetMovingUnitTargetTitle(isCurrentTarget, unit, isTower)
			);
			TargetTypeTitle.Set(targetTitle);
		}

		public void OnOpenCallback()
		{
			if (OnOpen != null)
			{
				OnOpen(_ownerId, _targetId, _unitId);
			}
		}

		public void OpenTroopsInfo()
		{
			// Trading rows never open the troops info form.
			if (_isTrading)
				return;

			// Someone else's robbery is shown as a warning message instead of the form.
			if (_ownerId != AppModel.UserId && _orderId == TroopsOrderId.Robbery)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("forms-commandCenter-movingUnitsTab-robberyToUserSectorWarning"),
					DialogResult.Ok);

				return;
			}

			AppViewModel.Forms.Open(FormType.TroopsInfo,
				new TroopsInfoContext.State
				{
					OwnerId = _ownerId,
					TargetId = _targetId,
					UnitId = _unitId,
					FilterCategory = TroopsFilterCategories.Moving,
					OrderId = _orderId,
					MapObjectType = _targetTypeId
				});
		}
	}
}
