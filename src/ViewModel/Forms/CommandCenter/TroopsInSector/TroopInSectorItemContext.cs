/*
 * Builds one row of the troops-in-sector lists: a group summary, a single unit, an empty notice or
 * a header, depending on the Params passed to Set. Set stores the owner, target, unit and filter,
 * and derives the order id, icon, header and empty texts from the filter. For help squads it also
 * fills in the owner's avatar and sector name. SetGeneralTroopsParameters sums troop counts for
 * summary rows and sets the filter, order and owner without touching the other fields.
 * OnOpenCallback opens the troops info form with the stored ids unless the row is unclickable.
 */
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.Model;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.ViewModel.Forms.TroopsInfo;
using Assets.ViewModel.Controls;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Units;

namespace Assets.ViewModel.Forms.CommandCenter.TroopsInSector
{
	public class TroopInSectorItemContext : SimpleContext, IFakeableContext, ISettableContext2<TroopInSectorItemContext.Params>
    {
        public readonly UserNoteContext User = new UserNoteContext();

		public readonly BoolProperty IsHelpSquad = new BoolProperty();
		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsFirstOne = new BoolProperty();
		public readonly BoolProperty IsLastInList = new BoolProperty();
		public readonly BoolProperty IsClickable = new BoolProperty();
		public readonly BoolProperty OwnerTextVisibility = new BoolProperty();

		public readonly IntProperty IconIndex = new IntProperty();
		/// <summary>
		/// The row's UsageType as a number, for the view to pick its layout.
		/// </summary>
		public readonly IntProperty UsageTypeId = new IntProperty();

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Header = new StringProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty EmptyText = new StringProperty();
		public readonly StringProperty TroopsAmount = new StringProperty();
		public readonly StringProperty OwnerText = new StringProperty();

		/// <summary>
		/// Opened as the order in the troops info form; updated from the filter, and forced to
		/// Reinforcement for help squads.
		/// </summary>
		private TroopsOrderId _orderId = TroopsOrderId.All;
		private long? _ownerId;
		private long? _targetId;
		private bool _isEmitter;
		private bool _isUnclickable;
		private TroopsFilterCategories _filterCategories;
		private long? _unitId;

		/// <summary>
		/// What a row of the list stands for: a group summary, one unit, an empty list, or a
		/// garrison slot in one of its states.
		/// </summary>
		public enum UsageType
		{
			GeneralInfo,
			UnitInfo,
			LockedUnitInfo,
			EmptyTroops,
			EmptyAlliesTroops,
			FreeSlot,
			LockedFreeSlot,
			BuySlot,
			CheaperSlot
		}

        /// <summary>
        /// Inputs for Set. A null FilterCategories, GeneralTroopsAmount or GeneralTitle leaves the
        /// row's earlier filter, amount or title in place. OwnerId and TargetId are always
        /// overwritten.
        /// </summary>
        public struct Params
        {
			public long? OwnerId;
			public long? TargetId;
			public long? UnitId;
			public TroopsFilterCategories? FilterCategories;
			public int? GeneralTroopsAmount;
			public string GeneralTitle;
			public bool First;
			public bool IsEmitter;
			public bool IsEmpty;
			public bool IsUnclickable;
			public bool IsLastInList;
			public Unit CurrnentUnit;
			public Action LoadLocations;
			public UsageType ItemUsageType;

			// The later version's callers name the first-row flag and the filter so.
			public bool IsFirstInList { get { return First; } set { First = value; } }
			/// <summary>
			/// A null filter reads as the enum's default value.
			/// </summary>
			public TroopsFilterCategories Filter { get { return FilterCategories ?? default(TroopsFilterCategories); } set { FilterCategories = value; } }
        }

        public TroopInSectorItemContext()
		{
		}

        public void Set(UserReadContext user, Params data)
		{
			_ownerId = data.OwnerId;
			_targetId = data.TargetId;
			_isEmitter = data.IsEmitter;
			_isUnclickable = data.IsUnclickable;
			// Cleared on every call so a reused row does not keep the unit id of an earlier unit
			// row.
			_unitId = null;
			// A unit row belongs to the unit's owner and opens that unit.
			if (data.CurrnentUnit != null)
			{
				_ownerId = data.CurrnentUnit.OwnerUserId;
				_unitId = data.CurrnentUnit.UnitId;
			}
			IsLastInList.Set(data.IsLastInList);
			UsageTypeId.Set((int)data.ItemUsageType);
			// A location target whose note is not loaded yet asks the caller to load it.
			if (_targetId < 0 && data.LoadLocations != null && AppModel.LocationNotes[-_targetId.Value] == null)
				data.LoadLocations();

			// With no filter, the earlier filter and order id stay; a new row keeps the field
			// defaults.
			if (data.FilterCategories != null)
			{
				_filterCategories = (TroopsFilterCategories)data.FilterCategories;
				_orderId = GetTroopsOrderIdByFilter(_filterCategories);
			}

			if (data.GeneralTroopsAmount != null)
			{
				TroopsAmount.Set(string.Format("({0})", data.GeneralTroopsAmount));
			}

			if (data.GeneralTitle != null)
			{
				Title.SetLocalizedValue(data.GeneralTitle);
			}

			IsEmpty.Set(data.IsEmpty);
			IsFirstOne.Set(data.First);
			// An unlisted filter falls to icon 0, the same icon as the ally filters.
			IconIndex.Set(GetIconId(_filterCategories));

			// These three filters mark a squad helping another sector.
			bool isHelpSquad = _filterCategories == TroopsFilterCategories.AllyUnit ||
				_filterCategories == TroopsFilterCategories.ThisUserInOtherSector || 
				_filterCategories == TroopsFilterCategories.AllyUnitInEmitter;

			// An owner is needed too; a summary of foreign troops has none.
			IsHelpSquad.Set(isHelpSquad && _ownerId != null);

			IsClickable.Set(!data.IsUnclickable);

			if (data.IsEmpty)
				EmptyText.SetLocalizedValue(GetEmptyText(_isEmitter, data.First));

			if (data.First)
				Header.SetLocalizedValue(GetHeaderText(_isEmitter, _filterCategories));

			// Rows without an owner, or that are not help squads, stop here and keep the order id
			// derived from the filter.
			if (_ownerId == null || !isHelpSquad)
				return;


            // Checks the owner given in Params, not the one taken from CurrnentUnit.
            var isOurUser = data.OwnerId == user.Id && data.OwnerId != null;

			UserNote ownerNote = AppModel.UserNotes[(long)_ownerId];
			if (ownerNote == null)
                return;

			User.Set(ownerNote);

			Name.Set(ownerNote.SectorName);

			if (isOurUser)
				OwnerText.Set(string.Format("({0})", 
					Localizer.Instance.Localize("forms-emitter-unitsTab-yoursUnit")));

			OwnerTextVisibility.Set(isOurUser);

			// Help squad rows always open reinforcements, replacing the order id from the filter.
			_orderId = TroopsOrderId.Reinforcement;
		}

		/// <summary>
		/// Shows the group's total troop count; own troops open the user's own units, foreign
		/// ones those of every owner.
		/// </summary>
		public void SetGeneralTroopsParameters(UserReadContext user, IEnumerable<Unit> units, TroopsFilterCategories filter, TroopsOwnerType ownerType)
		{
			// Units with no payload or no troops count as zero. Units holding {1:3, 2:5} and {1:2}
			// give 10, and a null list gives 0.
			long amount = units == null ? 0 : units.Where(u => u.TroopsPayload != null && u.TroopsPayload.Troops != null).Sum(u => u.TroopsPayload.Troops.CountByType.Values.Sum());
			SetGeneralTroopsParameters(user, amount, filter, ownerType);
		}

		/// <summary>
		/// The same for troops given as counts by troop type.
		/// </summary>
		public void SetGeneralTroopsParameters(UserReadContext user, Dictionary<int, long> troops, TroopsFilterCategories filter, TroopsOwnerType ownerType)
		{
			SetGeneralTroopsParameters(user, troops == null ? 0 : troops.Values.Sum(), filter, ownerType);
		}

		private void SetGeneralTroopsParameters(UserReadContext user, long amount, TroopsFilterCategories filter, TroopsOwnerType ownerType)
		{
			_filterCategories = filter;
			_orderId = GetTroopsOrderIdByFilter(filter);
			// Own troops open the current user's units. Any other owner type leaves the owner
			// null, so every owner's units are shown.
			_ownerId = ownerType == TroopsOwnerType.Own ? user.Id : (long?)null;
			TroopsAmount.Set(string.Format("({0})", amount));
		}

		public void SetFake()
		{
			// Placeholder rows only switch on the help squad look.
			IsHelpSquad.Set(true);
		}

		/// <summary>
		/// Ally and emitter filters open reinforcements and the bunker filter opens bunker troops;
		/// any other filter shows all orders.
		/// </summary>
		private TroopsOrderId GetTroopsOrderIdByFilter(TroopsFilterCategories filter)
		{
			switch (filter)
			{
				case TroopsFilterCategories.AllyUnit:
				case TroopsFilterCategories.AllyUnitsAll:
				case TroopsFilterCategories.ThisUserInOtherSector:
				case TroopsFilterCategories.AllUnitsInEmitter:
				case TroopsFilterCategories.AllyUnitInEmitter:
					return TroopsOrderId.Reinforcement;
				case TroopsFilterCategories.ThisUserInBunker:
					return TroopsOrderId.Bunker;
				default:
					return TroopsOrderId.All;
			}
		}

		private int GetIconId(TroopsFilterCategories filter)
		{
			switch (filter)
			{
				case TroopsFilterCategories.AllyUnit:
				case TroopsFilterCategories.AllyUnitInEmitter:
					return 0;
				case TroopsFilterCategories.ThisUserInBunker:
					return 1;
				case TroopsFilterCategories.ThisUserAll:
				case TroopsFilterCategories.AllUnitsInEmitter:
					return 2;
				default:
					return 0;
			}
		}

		private string GetHeaderText(bool isEmitter, TroopsFilterCategories filter)
		{
			if (isEmitter)
			{
				return filter == TroopsFilterCategories.AllUnitsInEmitter ?
					"forms-emitter-unitsTab-allUnits":
					"forms-emitter-unitsTab-reinforcementUnit";
			}
			return "forms-commandCenter-inSectorTroopsAllyUnitsTilte";
		}

		private string GetEmptyText(bool isEmitter, bool isFirst)
		{
			// Emitter rows after the first get the new-member message, the first emitter row gets
			// the no-allies text, and rows outside the emitter always get the command center text.
			if (isEmitter && !isFirst)
				return "forms-emitter-unitsTab-newAllianceMemberMessage";

			return !isEmitter ?
				"forms-commandCenter-tabTroopsInSector-emptyAllyUnitsList" :		
				"forms-emitter-unitsTab-noAllyUnits";
		}

		private string GetSectorName(string name, bool isCurrentUser)
		{
			return isCurrentUser ? string.Format("{0} ({1})", name, 
				Localizer.Instance.Localize("forms-emitter-unitsTab-yoursUnit")) : name;
		}

		public void OnOpenCallback()
		{
			if (_isUnclickable)
				return;

			AppViewModel.Forms.Open(FormType.TroopsInfo,
				new TroopsInfoContext.State
				{
					OwnerId = _ownerId,
					UnitId = _unitId,
					TargetId = _targetId != null ? (long)_targetId : AppModel.UserId,
					FilterCategory = _filterCategories,
					TurnOnDropDownFilter = _filterCategories == TroopsFilterCategories.AllFriendly,
					OrderId = _orderId,
					IsEmitter = _isEmitter
				});
		}
    }
}
