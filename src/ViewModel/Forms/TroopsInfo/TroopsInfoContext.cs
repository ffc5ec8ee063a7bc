/*
 * Drives a form that lists troops for an owner, unit or target, and opens the troop sending form
 * for the actions it offers. The form's State supplies the owner, unit, target, category and
 * order. Refresh checks that state, merges it with the two drop-down selections and pushes the
 * result into the embedded troops list. It then sets the title and, last, the visibility flags.
 * The drop-downs are filled once in Initialize, and their indices are read again on every Refresh.
 * Each public send or return action builds a fresh TroopsSendingContext.State from CurrentState
 * and returns early when there is no state.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.TroopsSending;
using System;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Forms.TroopsInfo
{
    public class TroopsInfoContext : FormContext<TroopsInfoContext.State>
	{
		public class State
		{
		    /// <summary>
		    /// Null means no owner was given: Refresh then leaves User as it was, SendToBunker and
		    /// SendToLocation do nothing, and the other send actions fall back to the current user.
		    /// </summary>
		    public long? OwnerId;
			public long? UnitId;
			public long TargetId;
			public TroopsFilterCategories FilterCategory;
			
			public TroopsOrderId OrderId;
			/// <summary>
			/// When true, Refresh takes the owner category from OwnerDropDown's index instead of
			/// from FilterCategory.
			/// </summary>
			public bool TurnOnDropDownFilter;

			public MapObjectTypeId MapObjectType;

			public bool IsEmitter;

			// The mine the troops are shown for, handed on when troops are sent to it.
			public UserRef<Location> LocationRef;
			public LocationNote DynamicLocationNote;

			// The later version's callers give the target and filter as two structs.
			public TroopsFilterHelper.FilterSettings FilterSettings
			{
				get { return new TroopsFilterHelper.FilterSettings { OwnerId = OwnerId, UnitId = UnitId, TargetId = TargetId, MapObjTypeId = MapObjectType }; }
				// A null TargetId is stored as 0, so reading the property back after setting it
				// with a null target gives 0, not null.
				set { OwnerId = value.OwnerId; UnitId = value.UnitId; TargetId = value.TargetId ?? 0; MapObjectType = value.MapObjTypeId; }
			}

			public TroopsFilterHelper.Filter Filter
			{
				get { return new TroopsFilterHelper.Filter { CategoryFilter = FilterCategory }; }
				// Only the category is kept: the setter drops KindIdfilter from the value, and the
				// getter never fills it in.
				set { FilterCategory = value.CategoryFilter; }
			}
		}

		/// <summary>
		/// The category Refresh settled on, taken either from the owner drop-down or from the
		/// state.
		/// </summary>
		private TroopsFilterCategories _filter;

		/// <summary>
		/// Null means no kind filter, which is the first entry of KindIdDropDown.
		/// </summary>
		private TroopsKindId? _kindIdFilter;

        /// <summary>
        /// Copied from the state in Refresh before SetUiVisibility reads it, so SetUiVisibility
        /// must run after that assignment.
        /// </summary>
        private bool _isEmitter;

		public readonly UserNoteContext User = new UserNoteContext();

		public readonly TroopsInfoControlContext TroopsInfo = new TroopsInfoControlContext();
		public readonly DropDownContext OwnerDropDown = new DropDownContext();
		public readonly DropDownContext KindIdDropDown = new DropDownContext();

		public readonly BoolProperty HeaderVisibility = new BoolProperty();
		public readonly BoolProperty IsBunker = new BoolProperty();
		public readonly IntProperty TroopsOredrTypeIndex = new IntProperty();
		public readonly BoolProperty TroopsButtonsVisibility = new BoolProperty();
		public readonly BoolProperty FilterVisibility = new BoolProperty();
		public readonly BoolProperty OwnerFilterVisibility = new BoolProperty();
		public readonly BoolProperty IsBunkerEmplty = new BoolProperty();
		public readonly BoolProperty SendButtonVisibility = new BoolProperty();

		/// <summary>
		/// Refresh casts the selected index straight to TroopsFilterCategories, so the order of
		/// these entries must follow the enum's values.
		/// </summary>
		private static readonly string[] OwnerFilterStr = { "forms-troopsInfo-filterAll", "forms-troopsInfo-filterMine", "forms-troopsInfo-filterAlly" };
		/// <summary>
		/// Entry 0 means no filter; entry n maps to TroopsKindId n - 1.
		/// </summary>
		private static readonly string[] TypeFilterStr = { "forms-troopsInfo-filterAll", "forms-troopsInfo-filterAttack", "forms-troopsInfo-filterDefense", "forms-troopsInfo-filterIntelligence" };

		protected override void Initialize(UserReadContext user)
		{
			OwnerDropDown.Set(OwnerFilterStr);
			KindIdDropDown.Set(TypeFilterStr);
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(h => OwnerDropDown.OnItemSelected += h, h => OwnerDropDown.OnItemSelected -= h);
			Subscriber.Enable(h => KindIdDropDown.OnItemSelected += h, h => KindIdDropDown.OnItemSelected -= h);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Refresh needs a state; a form opened without one fails here rather than later on a
			// null field.
			if (CurrentState == null)
			{
				throw new InvalidOperationException("Cannot initialize TroopsInfo, wrong state.");
			}

			var ownerFilterIndex = OwnerDropDown.Index;
			_filter = CurrentState.TurnOnDropDownFilter ? (TroopsFilterCategories)ownerFilterIndex : CurrentState.FilterCategory;
			// Index 2 gives (TroopsKindId)1. Index 0 gives -1, which the check below replaces with
			// null, so the check must come after this line.
			_kindIdFilter = (TroopsKindId?)(KindIdDropDown.Index - 1);

		    _isEmitter = CurrentState.IsEmitter;

			if (KindIdDropDown.Index == 0)
			{
				_kindIdFilter = null;
			}

			if (CurrentState.OwnerId != null)
			{
				User.Set(CurrentState.OwnerId.Value);
			}

			// When the state's category shows a header, that category is used and the drop-down
			// choice is ignored.
			TroopsInfo.Set(new TroopsInfoControlContext.Data
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = CurrentState.OwnerId,
					TargetId = CurrentState.TargetId,
                    UnitId = CurrentState.UnitId,
                    MapObjTypeId = CurrentState.MapObjectType
				},

				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsInfoHelper.GetTroopsInfoHeaderVisibility(CurrentState.FilterCategory) ? CurrentState.FilterCategory : _filter,
					KindIdfilter = _kindIdFilter
				},

				IsEmitter = CurrentState.IsEmitter,

				OrderId = CurrentState.OrderId,
			});

		    // The unit is looked up only when UnitId is set; otherwise the title is built with a
		    // null unit.
		    var unit = CurrentState.UnitId.HasValue ? user.Units.GetUnit(CurrentState.UnitId.Value) : null;
            TitleText.SetLocalizedValue(TroopsInfo.GetHeaderTitle(CurrentState.IsEmitter, unit));

            SetUiVisibility(user);
		}

		private void SetUiVisibility(UserReadContext user)
		{
            IsBunker.Set(TroopsInfoHelper.CheckTroopsFilterEqualityToBunker(CurrentState.FilterCategory, CurrentState.OrderId));
			SendButtonVisibility.Set(TroopsInfoHelper.GetSendButtonVisibility(CurrentState.FilterCategory, CurrentState.TargetId));
			
		    var troopsButtonsVisibility = TroopsInfoHelper.CheckIfUnitCompoundCanBeChanged(CurrentState.FilterCategory, CurrentState.OwnerId);

			TroopsButtonsVisibility.Set(troopsButtonsVisibility);

			// IsBunkerEmplty is updated only while the buttons are shown; otherwise it keeps its
			// last value.
			if (troopsButtonsVisibility)
			{
                // For an emitter, the squad count at TargetId decides; otherwise the bunker check
                // for the category decides.
                var isBunkerEmpty = _isEmitter
                    ? EmitterUnitsHelper.CheckUserSquadAmountInEmitter(user, CurrentState.TargetId)
					: TroopsInfoHelper.CheckIfBunkerIsEmpty(user, CurrentState.FilterCategory);
				
				IsBunkerEmplty.Set(isBunkerEmpty);
			}

            HeaderVisibility.Set(TroopsInfoHelper.GetTroopsInfoHeaderVisibility(CurrentState.FilterCategory));
			OwnerFilterVisibility.Set(CurrentState.FilterCategory == TroopsFilterCategories.AllFriendly);
		}

		public void SendToBunker()
		{
			if (CurrentState == null || CurrentState.OwnerId == null)
			{
				return;
			}

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = CurrentState.OwnerId.Value, TargetId = CurrentState.TargetId },
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
				OrderId = TroopsOrderId.Bunker
			});
		}

		public void SendToLocation()
		{
			if (CurrentState == null || CurrentState.OwnerId == null)
			{
				return;
			}

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = CurrentState.OwnerId.Value, TargetId = CurrentState.TargetId },
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
				OrderId = CurrentState.OrderId,
				MineInfo = new TroopsSendingContext.DynamicMineInfo(CurrentState.LocationRef, CurrentState.DynamicLocationNote, CurrentState.OrderId)
			});
		}

		public void OnClickSend()
		{
			if (CurrentState == null)
			{
				return;
			}

			// A negative target skips the user-note lookup and the newbie check, and opens the
			// sending form at once.
			if (CurrentState.TargetId < 0)
			{
				ClickSendCallback();
				return;
			}

			var userNote = AppModel.UserNotes[CurrentState.TargetId];
			// The callback is handed to the helper, which decides when it runs.
			TroopsSendingHelper.CheckAndWarnNewbie(userNote, CurrentState.OrderId, ClickSendCallback);
		}

		/// <summary>
		/// Reads CurrentState without a null check of its own and relies on the check in
		/// OnClickSend.
		/// </summary>
		private void ClickSendCallback()
		{
			var ownerId = CurrentState.OwnerId != null ? CurrentState.OwnerId.Value : AppModel.UserId;
			// Troops viewed in the bunker are sent with FromBunker, and every other category is
			// sent with Delivery; the same order also goes into the mine info.
			var orderId = CurrentState.FilterCategory == TroopsFilterCategories.ThisUserInBunker ? TroopsOrderId.FromBunker : TroopsOrderId.Delivery;

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = ownerId, TargetId = CurrentState.TargetId },
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
				OrderId = orderId,
				MineInfo = new TroopsSendingContext.DynamicMineInfo(CurrentState.LocationRef, CurrentState.DynamicLocationNote, orderId)
			});
		}

		public void OnClickReturnFromBunker()
		{
			if (CurrentState == null)
			{
				return;
			}

			var ownerId = CurrentState.OwnerId != null ? CurrentState.OwnerId.Value : AppModel.UserId;
			// Example: owner 5 viewed by user 7 gives target 7, while the user's own troops go to
			// the state's TargetId.
			var targetId = ownerId == AppModel.UserId ? CurrentState.TargetId : AppModel.UserId;

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = ownerId, TargetId = targetId, UnitId = CurrentState.UnitId },
				Filter = new TroopsFilterHelper.Filter { CategoryFilter = CurrentState.FilterCategory },
				OrderId = TroopsOrderId.Return
			});
		}
	}
}
