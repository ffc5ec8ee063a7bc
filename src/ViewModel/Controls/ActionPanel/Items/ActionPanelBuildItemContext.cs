/*
 * Drives one worker slot of the action panel build list, chosen by index through Set. Refresh
 * reads the worker's state to pick a display State, a name and the action button that applies,
 * then calls RefreshOnNormalized. RefreshOnNormalized also runs on normalized updates to keep
 * construction time, progress and a zero-cost free boost current. The chosen state and action type
 * are kept in fields that the click handlers read later, so a click acts on what the last refresh
 * showed. The boost and purchase handlers gather what they need inside a read-user scope, then
 * open forms, popups, dialogs or commands after it closes.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Controls.ActionPanel.Items  {
	public class ActionPanelBuildItemContext : RefreshableContext, ISettableContext<int> {
		#region Public Fields

		public readonly IntProperty State = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly BoolProperty HasAction = new BoolProperty();

		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly IntProperty BuildingLevel = new IntProperty();
		public readonly FloatProperty BuildingProgress = new FloatProperty();
		public readonly StringProperty TimeLeft = new StringProperty();

		public readonly IntProperty ActionType = new IntProperty();
		public readonly StringProperty ActionText = new StringProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		public readonly StringProperty WorkerPrice = new StringProperty();

		#endregion
		#region Protected Methods

		protected override void RefreshFake() {
			State.Set((int)States.ReadyForBuy);
			Name.Set("Worker 1");
			HasAction.Set(true);
			ActionType.Set((int)ActionTypes.BuyWorker);
			BuildingTypeId.Set(100);
			BuildingProgress.Set(0.7f);
			TimeLeft.Set("12м. 33с.");
			WorkerPrice.Set("1300");
			ActionText.Set("Купить");
		}

		/// <summary>
		/// Only a changed index calls MarkAsDirty. Setting the same index again does nothing.
		/// </summary>
		public void Set(int workerIndex) {
			if(_workerIndex == workerIndex) {
				return;
			}
			_workerIndex = workerIndex;
			MarkAsDirty();
		}

		#endregion

		#region Private Fields

		private int _workerIndex;

		#endregion
		#region Contructors

		public ActionPanelBuildItemContext() {
		}

		#endregion

		#region Overrides of RefreshableContext

		protected override void Subscribe(UserReadContext user) {
			Subscriber.Enable(user.Workers.OnChanged);
			Subscriber.EnableOnNormalized();
		}

		protected override void RefreshOnNormalized(UserReadContext user) {
			// An out-of-range index leaves all displayed values untouched.
			if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length) {
				return;
			}
			var workerInfo = user.Workers.Workers[_workerIndex];
			var building = workerInfo.BuildingObject;
			if(building != null) {
				// A construction that is only starting shows a localized "started" message and
				// zero progress instead of a time.
				if(building.ConstructionInfo.IsStartingProgress) {
					TimeLeft.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
					BuildingProgress.Set(0f);
				} else {
					var leftTime = building.ConstructionInfo.LeftTime;
					TimeLeft.Set(leftTime != null && leftTime.Value.TotalSeconds > 1 ? DateFormatHelper.GetDateTimeString(leftTime.Value) : string.Empty);
					var progress = building.ConstructionInfo.Progress;
					// Progress arrives as 0–100 and is shown as 0–1. A missing value shows as 0.
					BuildingProgress.Set(progress != null ? progress.Value / 100f : 0f);
					var boostCost = user.Shop.GetInstantObjectBoostPrice(building);
					if(boostCost != null) {
						BoostCost.Set((int)boostCost.GoldMoney);
						// A zero gold boost price replaces the action chosen in Refresh with
						// FreeBoost. Because this runs on every normalized update, the button
						// switches to free as soon as the price reaches zero. A nonzero price
						// leaves the current action unchanged.
						if(BoostCost.Get() == 0) {
							_actionType = ActionTypes.FreeBoost;
							ActionType.Set((int)ActionTypes.FreeBoost);
							ActionText.SetLocalizedValue("controls-actionPanel-build-freeBoostAction");
						}
					}
				}
			} else {
				TimeLeft.Set(string.Empty);
				BuildingProgress.Set(0f);
			}
		}

		protected override void Refresh(UserReadContext user) {
			// An index outside the worker list shows the placeholder values and records the slot
			// as Disabled, so action clicks are ignored.
			if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length) {
				RefreshFake();
				_currentState = States.Disabled;
				return;
			}
			
			var workerInfo = user.Workers.Workers[_workerIndex];
			var building = workerInfo.BuildingObject;
			if(building != null) {
				BuildingTypeId.Set(building.Type.Id);
				BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(building));
				Name.Set(building.Type.Name);
			} else {
				// Empty worker slots are named by their 1-based number, so index 0 is shown as 1.
				Name.Set(Localizer.Instance.Localize("forms-buildingShop-workers_workerName", _workerIndex + 1));
			}

			switch(workerInfo.State) {
				case WorkerState.Busy:
					_currentState = States.IsBusy;
					UpdateBoostButton(user);
					break;
				case WorkerState.Ready:
					_currentState = States.Ready;
					HasAction.Set(false);
					break;
				case WorkerState.Disabled:
					// A disabled worker directly after a non-disabled one is the next to buy. For
					// example, states Ready, Disabled, Disabled give ReadyForBuy at index 1 and
					// Disabled at index 2. Index 0 is never offered for sale. This branch returns
					// before RefreshOnNormalized and the final State.Set, so it sets State itself.
					if(workerInfo.State == WorkerState.Disabled && _workerIndex > 0) {
						var prevWorkerInfo = user.Workers.Workers[_workerIndex - 1];
						if(prevWorkerInfo.State != WorkerState.Disabled) {
							_currentState = States.ReadyForBuy;
							State.Set((int)_currentState);
							WorkerPrice.Set(workerInfo.Price == null ? 0 : (int)workerInfo.Price.GoldMoney);
							UpdateBuyWorkerButton();
							return;
						}
					}
					_currentState = States.Disabled;
					HasAction.Set(false);
					break;
			}
			// Runs after the switch so that a zero boost price can still override the action that
			// UpdateBoostButton chose.
			RefreshOnNormalized(user);
			State.Set((int)_currentState);
		}

		#endregion

		#region Private Methods
		public void OnBuildingClick() {
			using (var user = AppModel.ReadUser()) {
				var workerInfo = user.Workers.Workers[_workerIndex];
				if (workerInfo == null || workerInfo.BuildingObject == null) {
					return;
				}
				AppViewModel.Forms.Open(FormType.BuildingInfoForm, 
				                        new BuildingInfoContext.State(new UserRef<SceneObject>(user, workerInfo.BuildingObject)));
			}
		}

		public void OnActionButtonClick() {
			// Only ReadyForBuy and IsBusy have an action. Clicks in the Ready or Disabled state
			// are ignored.
			switch (_currentState) {
			case States.ReadyForBuy:
				BuyWorker();
				break;
			case States.IsBusy:
				BoostBuilding();
				break;
			}
		}

		private void BoostBuilding() {
			UserRef<SceneObject> buildingRef;
			Resources boostCost = null;
			// The building reference and the crystal price are captured inside the read scope.
			// They are used after it is disposed, in the form, the command or the popup callback.
			using (var user = AppModel.ReadUser()) {
				var workerInfo = user.Workers.Workers[_workerIndex];
				if (workerInfo == null || workerInfo.BuildingObject == null) {
					return;
				}
				buildingRef = new UserRef<SceneObject>(user, workerInfo.BuildingObject);
				if (_actionType == ActionTypes.BoostWithCrystals) {
					boostCost = user.Shop.GetInstantObjectBoostPrice(workerInfo.BuildingObject);
				}
			}
			switch (_actionType) {
			case ActionTypes.BoostWithItems:
				AppViewModel.Forms.Open(FormType.BoostForm,
				                               new BoostContext.State(buildingRef));
				break;
			case ActionTypes.FreeBoost:
				new BuyBoostCmd(BoostTypeId.InstantBuilding, buildingRef).Execute();
				break;
			case ActionTypes.BoostWithCrystals:
				if(boostCost == null) {
					return;
				}
				// When CheckAndOpen returns false the boost stops. Otherwise the boost still waits
				// for the confirmation popup, and the command runs only on OK.
				if (!MiniBankHelper.CheckAndOpen(boostCost)) {
					return;
				}
				AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State {
					Resources = boostCost,
					OnOkClick = delegate {
						new BuyBoostCmd(BoostTypeId.InstantBuilding, buildingRef).Execute();
					}
				});
				break;
			}
		}

		private void BuyWorker() {
			int buyPrice;
			using (var user = AppModel.ReadUser()) {
				var workerInfo = user.Workers.Workers[_workerIndex];
				if (workerInfo == null || workerInfo.Price == null) {
					return;
				}
				// Uses the same CheckAndOpen gate as boosting. A passing check leads to a yes/no
				// message box showing the gold price, and the worker is bought only on Yes.
				if (!MiniBankHelper.CheckAndOpen(workerInfo.Price)) {
					return;
				}
				buyPrice = workerInfo.Price == null ? 0 : (int)workerInfo.Price.GoldMoney;
			}
			var message = Localizer.Instance.Localize("forms-buildingShop-workers_buyAlert", buyPrice);
			AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Yes | DialogResult.No, true, 
			                                           delegate(DialogResult result) {
				if(result == DialogResult.Yes) {
					new BuyConstructionWorkerCmd().Execute();
				}
			});
		}

		private void UpdateBuyWorkerButton() {
			HasAction.Set(true);
			_actionType = ActionTypes.BuyWorker;
			ActionType.Set((int)_actionType);
			ActionText.SetLocalizedValue("controls-actionPanel-build-buyWorkerAction");
		}

		private void UpdateBoostButton(UserReadContext user) {
			HasAction.Set(true);
			// Item types that carry boost data count as boosters. Owning any one of them, matched
			// by id, selects BoostWithItems, which opens the boost form. Otherwise the crystal
			// path is used.
			var boostItems = Assets.Model.Gameplay.Static.StaticData.Current.BlackMarketData.Items.Where(item => item.BoostData != null );
			bool hasBoosterItem = boostItems.Any(itemType =>  user.BlackMarket.BoughtItems.Exists(item => itemType.Id == (int)item.Id) );
			_actionType = hasBoosterItem ? ActionTypes.BoostWithItems : ActionTypes.BoostWithCrystals;
			ActionType.Set((int)_actionType);
			ActionText.SetLocalizedValue("controls-actionPanel-build-boostAction");
		}
		#endregion
		#region Public Types

		/// <summary>
		/// Published to the view as an int through State, so the numeric values follow declaration
		/// order.
		/// </summary>
		public enum States {
			IsBusy,
			Ready,
			ReadyForBuy,
			Disabled
		}

		#endregion

		#region Private Types

		enum ActionTypes {
			BoostWithCrystals,
			FreeBoost,
			BuyWorker,
			BoostWithItems
		}
		/// <summary>
		/// Written by Refresh and RefreshOnNormalized and read by the click handlers. Both fields
		/// start at their first enum value, IsBusy and BoostWithCrystals.
		/// </summary>
		private States _currentState;
		private ActionTypes _actionType;
		#endregion
	}
}
