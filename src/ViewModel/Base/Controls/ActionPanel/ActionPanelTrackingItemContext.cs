/*
 * Tracks, for one panel slot chosen by the States value, the moving unit that arrives soonest and
 * publishes its progress, time left, order kind, badge counts and the one action (cancel, back,
 * boost with items or with crystals) the player may take on it. Subscribe hooks unit add, remove
 * and state events plus normalized ticks. Refresh filters units for the slot, picks the smallest
 * LeftTime, stores it in _nearestUnit and _currentUnit, sets badges and order, then calls
 * RefreshOnNormalized, which recomputes progress, time text and Action from that stored unit.
 * Click handlers act on _currentUnit and Action as left by the last refresh, and dialog callbacks
 * work on a UserRef captured before the dialog opened.
 */
using Assets.Model.Common.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Assets.Model.Base;
	using Assets.Model;
	using Assets.Model.Common.Localization;
	using Assets.Model.Base.Common.Settings;
	using Assets.Model.Common.Settings;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Gameplay;
	using Assets.Model.Base.Gameplay.Common;
	using Assets.Model.Gameplay.Common;
	using Assets.Model.Gameplay.Common.SceneObjects;
	using Assets.Model.Base.Gameplay.Dragon;
	using Assets.Model.Base.Gameplay.Map;
	using Assets.Model.Gameplay.Map;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.Model.Gameplay.Static;
	using Assets.Model.Base.Gameplay.Troops;
	using Assets.Model.Gameplay.Troops;
	using Assets.Model.Gameplay.Units;
	using Assets.ViewModel.Base;
	using Assets.ViewModel;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Base.Common.Misc;
	using Assets.ViewModel.Common.Misc;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Common.Navigation;
	using Assets.ViewModel.Base.Forms;
	using Assets.ViewModel.Forms;
	using Assets.ViewModel.Base.Forms.BlackMarket;
	using Assets.ViewModel.Forms.BlackMarket;
	using Assets.ViewModel.Base.Forms.Boost;
	using Assets.ViewModel.Forms.Boost;
	using Assets.ViewModel.Base.Forms.CommandCenter;
	using Assets.ViewModel.Forms.CommandCenter;
	using Assets.ViewModel.Base.Popups;
	using Assets.ViewModel.Popups;
	using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
	using UnityEngine;

	public class ActionPanelTrackingItemContext : RefreshableContext
	{
		#region Constants
		
		/// <summary>
		/// Published to the view only as an int through the Action accessor, so member order fixes
		/// the values: None is 0, Cancel 1, BoostWithItems 2, BoostWithCrystals 3, Back 4.
		/// </summary>
		private enum ActionTypes
		{
			None,
			Cancel,
			BoostWithItems,
			BoostWithCrystals,
			Back,
		}

		/// <summary>
		/// Written to UnitsFromSectorTypeId only for the FromSector slot; the other slots write 0,
		/// which is the same value as OnlyReinforcement.
		/// </summary>
		public enum UnitsFromSectorConsistType
		{
			OnlyReinforcement,
			ReinforcementAndAttack,
		}

		/// <summary>
		/// Fixed per instance by the constructor; it picks the name key, the unit filter in Refresh
		/// and the badge layout in SetBadges.
		/// </summary>
		public enum States
		{
			FromSector,
			ToSector,
			Enemies,
			Support,
		}

		/// <summary>
		/// Published as an int through UnitOrder; Refresh leaves the previous value in place when
		/// no unit is found or the troop order matches no case.
		/// </summary>
		private enum UnitOrders
		{
			Attack,
			Occupation,
			Intelligence,
			Reinforcement,
			TradingSupport,
			TroopsReturn,
		}

		#endregion

		#region Fields

		private readonly States _state;
		/// <summary>
		/// Reference to the unit picked by the last Refresh; rebuilt on every Refresh, and IsNull
		/// when no unit qualified.
		/// </summary>
		private UserRef<Unit> _currentUnit;
		private UserRef<SceneObject> _commandCenterRef;
		/// <summary>
		/// Raw unit object from the last Refresh, kept so RefreshOnNormalized can recompute the
		/// action on each tick without searching the units again.
		/// </summary>
		private Unit _nearestUnit;

		public readonly IntProperty State = new IntProperty();
		public readonly IntProperty ActionType = new IntProperty();
		public readonly BoolProperty NoUnits = new BoolProperty();
		public readonly IntProperty UnitOrder = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MainBadgeText = new StringProperty();
		public readonly StringProperty IntelligenceBadgeText = new StringProperty();
		public readonly StringProperty CaravansBadgeText = new StringProperty();
		public readonly IntProperty UnitsFromSectorTypeId = new IntProperty();
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty TimeLeft = new StringProperty();
		public readonly BoolProperty ShowButton = new BoolProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		/// <summary>
		/// Margin before arrival: a unit arriving within 3 seconds is not offered cancel, back or
		/// items-boost actions on its forward leg, and the back popup's deadline is moved 3 seconds
		/// earlier.
		/// </summary>
		private readonly TimeSpan _safeEndTime = TimeSpan.FromSeconds(3);
		#endregion

		#region Constructor

		/// <summary>
		/// Stores the slot and publishes it as an int so the view can pick its layout; the switch
		/// only sets the localized title for the slot.
		/// </summary>
		public ActionPanelTrackingItemContext(States state)
		{
			this._state = state;
			this.State.Set((int)this._state);

			switch (this._state)
			{
				case States.FromSector:
						this.Name.SetLocalizedValue("controls-actionPanel-tracking-order_FromSector");
						break;
				case States.ToSector:
						this.Name.SetLocalizedValue("controls-actionPanel-tracking-order_ToSector");
						break;
				case States.Enemies:
						this.Name.SetLocalizedValue("controls-actionPanel-tracking-order_Enemies");
						break;
				case States.Support:
						this.Name.SetLocalizedValue("controls-actionPanel-tracking-order_Supporters");
						break;
			}
		}

		#endregion

		#region Class methods

		private ActionTypes Action
		{
			get
			{
				return (ActionTypes)this.ActionType.Value;
			}

			set
			{
				this.ActionType.Set((int)value);
			}
		}

		#endregion

		#region Overrided methods

		/// <summary>
		/// Besides enabling refresh triggers, takes the first building of type 110 in the user's
		/// sector; when there is none the reference is not assigned here, and
		/// OnCommandCenterOpenClick checks it before opening its form.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			this.Subscriber.EnableOnNormalized();
			this.Subscriber.Enable(user.Units.OnUnitAdded);
			this.Subscriber.Enable(user.Units.OnUnitRemoved);
			this.Subscriber.Enable(user.Units.OnUnitStateChanged);
			var commandCenter = user.Sector.GetBuildingsByType(110).FirstOrDefault();
			if (commandCenter != null)
			{
				this._commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
			}
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// With no tracked unit every value falls back to empty, so the view shows no progress,
			// no timer and no action button.
			if (this._currentUnit.IsNull)
			{
				this.Progress.Set(0);
				this.TimeLeft.Set(string.Empty);
				this.Action = ActionTypes.None;
				return;
			}

			var unit = this._currentUnit.Get(user);
			// Missing progress or time publishes 0 and an empty string instead of leaving the
			// previous unit's values.
			this.Progress.Set(!unit.Progress.HasValue ? 0 : unit.Progress.Value / 100);
			this.TimeLeft.Set(!unit.LeftTime.HasValue ? string.Empty : FormatHelper.GetDateTimeString(unit.LeftTime.Value, DateFormatModes.Short));
			// The button is shown while any remaining time is left, measured in total
			// milliseconds.
			this.ShowButton.Set(unit.LeftTime.HasValue && unit.LeftTime.Value.TotalMilliseconds > 0);

			// Recomputed on every tick because the cancel period and the 3-second margin depend on
			// the current server time, so the offered action can change while the same unit is
			// tracked.
			this.Action = this.GetActionType(user, this._nearestUnit);

			// BoostCost is only refreshed for the crystal boost; for other actions it keeps its
			// last value, which Refresh zeroes for the cases that never lead to a crystal boost.
			if (this.Action == ActionTypes.BoostWithCrystals)
			{
				this.BoostCost.Set((int)user.Shop.GetInstantUnitReturnPrice(this._currentUnit.Get(user)).GoldMoney);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			var unitFilterStateId = UnitFilterStateId.Any;
			var unitFilterOwnerId = UnitFilterOwnerId.Any;
			// Maps the slot to a filter: own outgoing, own incoming, moving enemies, or incoming
			// allies.
			switch (this._state)
			{
				case States.FromSector:
						unitFilterStateId = UnitFilterStateId.Outgoing;
						unitFilterOwnerId = UnitFilterOwnerId.ThisUser;
						break;
				case States.ToSector:
						unitFilterStateId = UnitFilterStateId.Incoming;
						unitFilterOwnerId = UnitFilterOwnerId.ThisUser;
						break;
				case States.Enemies:
						unitFilterStateId = UnitFilterStateId.Moving;
						unitFilterOwnerId = UnitFilterOwnerId.Enemy;
						break;
				case States.Support:
						unitFilterStateId = UnitFilterStateId.Incoming;
						unitFilterOwnerId = UnitFilterOwnerId.Ally;
						break;
			}

			// Only the Enemies slot narrows the type to troops; every slot takes all troop orders.
			var processedUnits = user.Units.GetUnits((this._state == States.Enemies ? UnitFilterTypeId.Troops : UnitFilterTypeId.Any), unitFilterStateId, unitFilterOwnerId, TroopsOrderId.All);
			// Linear search for the smallest LeftTime, skipping null units and units without time.
			// Example: times 40s, none, 15s pick the 15s unit; on equal times the earlier one is
			// kept because the comparison is >=.
			var nearestTime = default(TimeSpan);
			this._nearestUnit = null;
			for (var i = 0; i < processedUnits.Count; i++)
			{
				var unit = processedUnits[i];
				if (unit == null)
				{
					continue;
				}

				if (!unit.LeftTime.HasValue)
				{
					continue;
				}

				// The first unit with a time is always taken because _nearestUnit is still null,
				// so the zero default of nearestTime never filters anything.
				if (this._nearestUnit != null && unit.LeftTime.Value >= nearestTime)
				{
					continue;
				}

				nearestTime = unit.LeftTime.Value;
				this._nearestUnit = unit;
			}

			// Rebuilt even when no unit was found, so _currentUnit.IsNull then guards the click
			// handlers.
			this._currentUnit = new UserRef<Unit>(user, this._nearestUnit);

			this.SetBadges(user, processedUnits);

			this.NoUnits.Set(this._nearestUnit == null);

			// A crystal boost is only offered for units on their way back, so the cost is cleared
			// when nothing is tracked or the user's own unit is still moving forward.
			if (this._nearestUnit == null || (this._nearestUnit.StateMovingForward != null && this._nearestUnit.OwnerUserId == AppModel.UserId))
			{
				this.BoostCost.Set(0);
			}

			if (this._nearestUnit != null)
			{
				// Trading payload wins over troops; for troops, any backward leg or a Return order
				// shows as TroopsReturn before the order itself is looked at, and Robbery shares
				// the Attack icon.
				if (this._nearestUnit.TradingPayload != null)
				{
					this.UnitOrder.Set((int)UnitOrders.TradingSupport);
				}
				else if (this._nearestUnit.TroopsPayload != null)
				{
					if (this._nearestUnit.StateMovingBack != null || this._nearestUnit.TroopsPayload.Order == TroopsOrderId.Return)
					{
						this.UnitOrder.Set((int)UnitOrders.TroopsReturn);
					}
					else
					{
						switch (this._nearestUnit.TroopsPayload.Order)
						{
							case TroopsOrderId.Attack:
							case TroopsOrderId.Robbery:
								this.UnitOrder.Set((int)UnitOrders.Attack);
								break;
							case TroopsOrderId.Occupation:
								this.UnitOrder.Set((int)UnitOrders.Occupation);
								break;
							case TroopsOrderId.Intelligence:
								this.UnitOrder.Set((int)UnitOrders.Intelligence);
								break;
							case TroopsOrderId.Reinforcement:
								this.UnitOrder.Set((int)UnitOrders.Reinforcement);
								break;
						}
					}
				}

				// Called only when a unit was found, so progress, time and action are filled in on
				// the same pass as the badges.
				this.RefreshOnNormalized(user);
			}
		}

		private ActionTypes GetActionType(UserReadContext user, Unit nearestUnit)
		{
			if (nearestUnit == null)
			{
				return ActionTypes.None;
			}

			// Arrival time of the current leg, forward first; with neither leg it is the default
			// DateTime, which makes canBeInstantlyReturned false. Example: arrival 10s ahead gives
			// 10s > 3s, true; 2s ahead gives false.
			var creationTime = nearestUnit.StateMovingForward != null ? nearestUnit.StateMovingForward.ArrivalTime : nearestUnit.StateMovingBack != null ? nearestUnit.StateMovingBack.ArrivalTime : default(DateTime);
			var isCanceling = nearestUnit.StateMovingForward != null ? nearestUnit.StateMovingForward.Canceling : nearestUnit.StateMovingBack != null && nearestUnit.StateMovingBack.Canceling;
			var canBeInstantlyReturned = (creationTime - AppModel.ServerTime.UtcNow) > this._safeEndTime;
			
			// Units already being canceled and units of other owners never get an action.
			if (isCanceling || nearestUnit.OwnerUserId != AppModel.UserId)
			{
				return ActionTypes.None;
			}

			// Own units moving forward with more than the margin left may be canceled, sent back,
			// or boosted with items.
			if (nearestUnit.StateMovingForward != null && nearestUnit.OwnerUserId == AppModel.UserId && canBeInstantlyReturned)
			{
				var cancelStatus = user.Units.IsCancelable(nearestUnit.UnitId);

				var unitSettings = AppModel.Settings.Features.Unit;
				var isTrading = nearestUnit.TradingPayload != null;
				// The cancel period is counted from departure, so Cancel becomes Back once that
				// period has passed even while the unit stays cancelable.
				var isCancelationPeriodAllow = AppModel.ServerTime.UtcNow - nearestUnit.StateMovingForward.DepartureTime < AppModel.Settings.Features.Unit.CancelationPeriod;
				var isTradingCancelDisabled = isTrading && unitSettings.TradingCancelationForItemOnly;
				// A trading unit whose setting restricts cancelation to items skips Cancel and
				// falls through to Back, which opens the item popup.
				if (cancelStatus && isCancelationPeriodAllow && !isTradingCancelDisabled)
				{
					return ActionTypes.Cancel;
				}

				if (cancelStatus)
				{
					return ActionTypes.Back;
				}

				// A unit that cannot be canceled gets an items boost only when it is not trading
				// and the cancel-unit feature is turned off.
				if (!isTrading && !AppModel.Settings.Features.CancelUnitEnabled)
				{
					return ActionTypes.BoostWithItems;
				}

				return ActionTypes.None;
			}

			// A backward leg that is not canceling and has a nonzero TargetUserId offers a boost;
			// this branch does not check the 3-second margin.
			if (nearestUnit.StateMovingBack != null && !nearestUnit.StateMovingBack.Canceling && nearestUnit.TargetUserId != 0)
			{
				// Only boost items with a positive TimeSeconds count; owning any one of them
				// selects the items boost, otherwise crystals are offered.
				var itemsWithOpenData =
					StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.BoostItems]
								.Where(
									item =>
									{
										var data = item.BoostData;

										return data.TimeSeconds > 0;
									});

				return itemsWithOpenData.Any(itemType => user.BlackMarket.GetItemsCount(itemType.Id) > 0)
					? ActionTypes.BoostWithItems
					: ActionTypes.BoostWithCrystals;
			}

			return ActionTypes.None;
		}

		/// <summary>
		/// FromSector badges show current over limit, for example 2 moving attacks with a limit of
		/// 5 gives "2/5"; the other slots show a plain count, empty when zero.
		/// </summary>
		private void SetBadges(UserReadContext user, ICollection<Unit> processedUnits)
		{
			switch (this._state)
			{
				case States.FromSector:
						var attackUnits = user.Units.GetMovingAttacks().ToList();
						var limitCounts = user.Technologies.GetMovingUnitCountLimit();

						this.MainBadgeText.Set(String.Format("{0}/{1}", attackUnits.Count, limitCounts.AttackCount));
						this.IntelligenceBadgeText.Set(String.Format("{0}/{1}", user.Units.GetMovingReconCount(), limitCounts.ReconCount));
						this.CaravansBadgeText.Set(String.Format("{0}/{1}", user.Units.GetMovingCaravansCount(), limitCounts.CaravansCount));
						this.UnitsFromSectorTypeId.Set((int)this.GetUnitsConsistType(attackUnits));

						break;
				case States.Support:
						var reinforcementCount = user.Units.GetMovingReinforcementCount();
						var foreignCaravansCount = user.Units.GetForeignCaravansCount();
						this.MainBadgeText.Set(reinforcementCount <= 0 ? string.Empty : reinforcementCount.ToString(CultureInfo.InvariantCulture));
						this.IntelligenceBadgeText.Set(string.Empty);
						this.CaravansBadgeText.Set(foreignCaravansCount <= 0 ? string.Empty : foreignCaravansCount.ToString(CultureInfo.InvariantCulture));
						this.UnitsFromSectorTypeId.Set(0);
						break;
				default:
						this.MainBadgeText.Set(processedUnits.Count <= 0 ? string.Empty : processedUnits.Count.ToString(CultureInfo.InvariantCulture));
						this.IntelligenceBadgeText.Set(string.Empty);
						this.CaravansBadgeText.Set(string.Empty);
						this.UnitsFromSectorTypeId.Set(0);
						break;
			}
		}
		
		/// <summary>
		/// Any troop unit whose order is not Reinforcement makes the result ReinforcementAndAttack;
		/// an empty list or only reinforcements gives OnlyReinforcement.
		/// </summary>
		private UnitsFromSectorConsistType GetUnitsConsistType(IEnumerable<Unit> units)
		{
			return units.Any(u => u.TroopsPayload != null && u.TroopsPayload.Order != TroopsOrderId.Reinforcement) ? UnitsFromSectorConsistType.ReinforcementAndAttack : UnitsFromSectorConsistType.OnlyReinforcement;
		}

		/// <summary>
		/// Items path: checks in a read scope whether the unit moves forward and whether a
		/// sending-troops boost item is owned; lacking the item it offers the boosts tab of the
		/// black market, else opens BoostForm for the tracked unit.
		/// </summary>
		private void BoostMoving(bool withItems)
		{
			if (withItems)
			{
				bool hasMovingItem;
				bool hasItems;
				using (var userContext = AppModel.ReadUser())
				{
					var unit = this._currentUnit.Get(userContext);
					hasMovingItem = unit.StateMovingForward != null;
					hasItems = userContext.BlackMarket.HasSendingTroopsBoostItem();
				}

				if (hasMovingItem && hasItems == false)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-unitMovingProgressControl-boostSendingTroopsDoesNotExist"), DialogResult.Ok, true, result =>
					{
						if (result == DialogResult.Ok)
						{
							AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Assets.ViewModel.Base.Forms.BlackMarket.Categories.Boosts));
						}
					}, buttonOkText: Localizer.Instance.Localize("forms-boost-buyBoosts"), buttonColor: ButtonColor.Red);

					return;
				}

				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(this._currentUnit));
			}
			else
			{
				// Crystal path: when the missing-resources helper returns false, asks for
				// confirmation with the gold price and runs the instant return on the unit
				// captured before the dialog, not whatever Refresh tracks later.
				using (var userContext = AppModel.ReadUserOrUseCurrent())
				{
					var boostedUnit = this._currentUnit;
					var price = userContext.Shop.GetInstantUnitReturnPrice(boostedUnit.Get(userContext));

					if (MiniBankHelper.TryOpenMissingResourcesPopup(price, null) == false)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-actionPanel-tracking-boostAlert", (int)price.GoldMoney), DialogResult.Yes | DialogResult.No, false, result =>
						{
							if (result != DialogResult.Yes)
							{
								return;
							}

							new UnitReturnInstantlyCmd(boostedUnit).Execute();
						}, buttonColor: ButtonColor.Red);
					}
				}
			}
		}

		#endregion

		#region User events handling

		/// <summary>
		/// Does nothing unless both a unit is tracked and the building reference was set by
		/// Subscribe; the form opens on its moving-units tab.
		/// </summary>
		public void OnCommandCenterOpenClick()
		{
			if (this._currentUnit.IsNull || this._commandCenterRef.IsNull)
			{
				return;
			}

			AppViewModel.Forms.Open(FormType.CommandCenterForm, new CommandCenterContext.State { TabToOpen = CommandCenterContext.Tab.MovingUnits });
		}

		/// <summary>
		/// Only the two boost actions respond; Cancel and Back have their own handlers.
		/// </summary>
		public void OnBoostButtonClick()
		{
			switch (this.Action)
			{
				case ActionTypes.BoostWithCrystals:
						this.BoostMoving(false);
						break;
				case ActionTypes.BoostWithItems:
						this.BoostMoving(true);
						break;
			}
		}

		/// <summary>
		/// The message key differs for trading units. The callback needs Yes, an active app and a
		/// tracked unit, then cancels the unit captured at click time.
		/// </summary>
		public void OnCancelButtonClick()
		{
			string messageKey;
			var cancelledUnit = this._currentUnit;
			using (var user = AppModel.ReadUser())
			{
				var unit = this._currentUnit.Get(user);
				messageKey = unit.TradingPayload != null ? "controls-actionPanel-tracking-cancelTradingUnit" : "controls-actionPanel-tracking-cancelAlert";
			}

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(messageKey), DialogResult.Yes | DialogResult.No, false, result =>
			{
				if (result != DialogResult.Yes || AppModel.IsActive == false || this._currentUnit.IsNull)
				{
					return;
				}

				// Action is cleared before sending the command so the button hides without waiting
				// for the next refresh.
				this.Action = ActionTypes.None;
				this.CancelUnit(cancelledUnit);
			}, buttonColor: ButtonColor.Red);
		}

		/// <summary>
		/// Returns without a popup while the unit is pending arrival or pending departure back.
		/// </summary>
		public void OnBackButtonClick()
		{
			DateTime? unitDepartureTsp = null;
			string messageKey;
			var cancelledUnit = this._currentUnit;
			IEnumerable<KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>> availableToOpenInstantItems;
			using (var user = AppModel.ReadUser())
			{
				var unit = this._currentUnit.Get(user);

				if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
				{
					return;
				}

				if (unit.LeftTime != null)
				{
					// Deadline for the popup is now plus time left, minus the 3-second margin,
					// matching the limit used in GetActionType.
					unitDepartureTsp = AppModel.ServerTime.UtcNow + unit.LeftTime;
				}

				messageKey = unit.TradingPayload != null ? "controls-actionPanel-tracking-cancelTradingUnit" : "controls-actionPanel-tracking-cancelAlert";

				// Each offered item is paired with a callback that cancels the captured unit using
				// an item.
				availableToOpenInstantItems = BlackMarketItemsProvider.GetCancelUnitItems(user, BlackMarketItemsProvider.State.AllItems)
					.Select(p => new KeyValuePair<BlackMarketItemBaseContext.Parameters, Action>(p, () => this.CancelUnit(cancelledUnit, true)));
			}

			AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, new BuyAndUseItemContext.CastomState
			{
				Header = Localizer.Instance.Localize(messageKey),
				Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-cancelUnitItemDescription"),
				Deadline = unitDepartureTsp == null ? (DateTime?)null : unitDepartureTsp.Value - this._safeEndTime,
				Items = availableToOpenInstantItems,
			});
		}

		/// <summary>
		/// A null reference is ignored. With an item the command gets the fixed id 10000, otherwise
		/// null; Action is cleared first so the button hides at once.
		/// </summary>
		private void CancelUnit(UserRef<Unit> unit, bool useCancelUnitItem = false)
		{
			if (unit.IsNull)
			{
				return;
			}

			this.Action = ActionTypes.None;

			const int cancelUnitItemTypeId = 10000;
			int? cancelUnitItemId = useCancelUnitItem ? cancelUnitItemTypeId : (int?)null;
			new UnitCancelCmd(unit, cancelUnitItemId).Execute();
		}
		#endregion
	}
}
