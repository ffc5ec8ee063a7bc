/*
 * Drives one worker slot of the build action panel, picked by index through Set, which marks the
 * context dirty for a later refresh. Refresh reads that worker from the user model and chooses a
 * display state: busy, ready, ready for purchase or disabled. It also fills the name and building
 * fields and decides which action the button performs. RefreshOnNormalized then updates the
 * time-dependent values, such as the countdown, construction progress and free boost. The click
 * handlers read the _currentState and _actionType left by the last refresh to decide whether to
 * buy a worker, boost, or open the building shop or info form.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    public class ActionPanelBuildItemContext : RefreshableContext, ISettableContext<int>
    {
        /// <summary>
        /// Index into user.Workers.Workers. Any value outside the array makes Refresh show fake
        /// data with the Disabled state, and makes RefreshOnNormalized do nothing.
        /// </summary>
        private int _workerIndex;
        /// <summary>
        /// Written only by Refresh. Read by RefreshOnNormalized and by every click handler, so
        /// clicks act on the state from the last refresh.
        /// </summary>
        private States _currentState;
        /// <summary>
        /// Chosen by UpdateBuyWorkerButton, UpdateBoostButton or the free-boost branch, and
        /// mirrored as an int in ActionType. BoostBuilding dispatches on it.
        /// </summary>
        private ActionTypes _actionType;
        
        /// <summary>
        /// Set only on the purchasable path, from the first configured additional-worker id, and
        /// passed on by BuyWorker.
        /// </summary>
        private int _blackMarketItemTypeId;
        private Resources _workerPrice;
        private Resources _itemPrice;
        
        /// <summary>
        /// Base display name, either the building type name or the localized worker name.
        /// RefreshOnNormalized appends a countdown to it rather than to Name.Value, so the
        /// countdown is not repeated on each tick.
        /// </summary>
        private string _name;
        /// <summary>
        /// Declaration order fixes the ints published through ActionType: BoostWithCrystals is 0
        /// and BoostWithItems is 3.
        /// </summary>
        private enum ActionTypes
        {
            BoostWithCrystals,
            FreeBoost,
            BuyWorker,
            BoostWithItems,
        }
        /// <summary>
        /// Published as ints through State, in declaration order: IsBusy is 0 and Disabled is 3.
        /// </summary>
        public enum States
        {
            IsBusy,
            Ready,
            ReadyForBuy,
            Disabled,
        }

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
        public readonly StringProperty AdditionalWorkerPrice = new StringProperty();
        public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
        public readonly BoolProperty HaveAdditionalWorker = new BoolProperty();
        public readonly BoolProperty ShowAdditionalWorker = new BoolProperty();

        /// <summary>
        /// Hard-coded placeholder values. Refresh also uses them when the index is out of range.
        /// </summary>
        protected override void RefreshFake()
        {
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

        public void Set(int workerIndex)
        {
            // A fresh instance holds index 0, so calling Set(0) first does not mark it dirty.
            if (_workerIndex == workerIndex)
                return;

            _workerIndex = workerIndex;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.EnableOnNormalized();
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Same bounds check as Refresh, but this one leaves every property unchanged.
            if (_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length)
                return;

            var worker = user.Workers.Workers[_workerIndex];
            var buildingObject = worker.BuildingObject;

            // A worker with an expiry (an additional worker) that is not busy gets its remaining
            // lifetime in the name. For example, Until 10:05 with normalized time 10:00 appends a
            // formatted 5 minutes.
            if (worker.Until.HasValue && _currentState != States.IsBusy)
            {
                var time =  worker.Until.Value - user.Normalization.Time;
                Name.Set($"{_name} ({FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues, false)})");
            }

            if (buildingObject != null)
            {
                // While construction is still starting, a localized "started" text and zero
                // progress replace the timer.
                if (buildingObject.ConstructionInfo.IsStartingProgress)
                {
                    TimeLeft.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");
                    BuildingProgress.Set(0f);
                }
                else
                {
                    var progressTime = buildingObject.ConstructionInfo.LeftTime;
                    // A null time, or one of 1 second or less (for example 0.8 s), shows an empty
                    // string.
                    var hasProgressTime = progressTime != null && progressTime.Value.TotalSeconds > 1;
                    TimeLeft.Set(hasProgressTime ? FormatHelper.GetDateTimeString(progressTime.Value, DateFormatModes.Short, true) : string.Empty);
                    // Progress is read as a percentage, so 70 becomes 0.7, and a missing value
                    // becomes 0.
                    BuildingProgress.Set(buildingObject.ConstructionInfo.Progress.HasValue ?
                        buildingObject.ConstructionInfo.Progress.Value / 100f :
                        0f);
                    
                    var buildingBoostPrice = user.Shop.GetInstantObjectBoostPrice(buildingObject);
                    if (buildingBoostPrice != null)
                    {
                        BoostCost.Set((int)buildingBoostPrice.GoldMoney);
                        // A zero gold price switches the action to a free boost, replacing the
                        // crystal or item boost chosen in Refresh. A nonzero price leaves the
                        // action as it was.
                        if (BoostCost.Value == 0)
                        {
                            ActionType.Set((int)(_actionType = ActionTypes.FreeBoost));
                            ActionText.SetLocalizedValue("controls-actionPanel-build-freeBoostAction");
                        }
                    }
                }
            }
            else
            {
                TimeLeft.Set(string.Empty);
                BuildingProgress.Set(0f);
            }
            
        }

        protected override void Refresh(UserReadContext user)
        {
            // State keeps the fake ReadyForBuy value here while _currentState becomes Disabled, so
            // the click handlers do nothing.
            if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length)
            {
                RefreshFake();
                _currentState = States.Disabled;
                return;
            }

            var worker = user.Workers.Workers[_workerIndex];            
            // A worker counts as additional exactly when it has an expiry time.
            IsAdditionalWorker.Set(worker.Until != null);

            var buildingObject = worker.BuildingObject;            
            if (buildingObject != null)
            {                
                BuildingTypeId.Set(buildingObject.Type.Id);
                BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(buildingObject));                
                _name = buildingObject.Type.Name;
            }
            else
            {
                // The worker number is 1-based, so index 0 gives the localized name with 1.
                _name = Localizer.Instance.Localize("forms-buildingShop-workers_workerName", _workerIndex + 1);
            }
            Name.Set(_name);

            switch (worker.State)
            {
                case WorkerState.Busy:
                    _currentState = States.IsBusy;
                    UpdateBoostButton(user);
                    break;

                case WorkerState.Ready:
                    _currentState = States.Ready;
                    HasAction.Set(false);
                    break;

                case WorkerState.Disabled:
                    // A disabled slot can be bought only when it is not the first and the slot
                    // before it is not disabled. Slots therefore unlock in order, and a disabled
                    // slot 0 stays Disabled.
                    if (_workerIndex > 0)
                    {
                        var previousWorker = user.Workers.Workers[_workerIndex - 1];

                        if (previousWorker.State != WorkerState.Disabled)
                        {
                            _currentState = States.ReadyForBuy;
                            // This path publishes State itself and then returns early. It skips
                            // hiding the additional worker and skips RefreshOnNormalized, so time
                            // and progress are not updated for a purchasable slot.
                            State.Set((int) _currentState);

                            _workerPrice = worker.Price;
                            // A null price is shown as 0.
                            WorkerPrice.Set(_workerPrice == null ? 0 : (int) _workerPrice.GoldMoney);
                            
                            UpdateBuyWorkerButton();
                            
                            // The additional-worker option appears only when static data lists at
                            // least one id, and only the first id is used.
                            ShowAdditionalWorker.Set(StaticData.Current.BlackMarketData.AdditionalWorkersIds.Count > 0);
                            if (ShowAdditionalWorker)
                            {
                                _blackMarketItemTypeId = StaticData.Current.BlackMarketData.AdditionalWorkersIds.First();
                                var itemType = StaticData.Current.BlackMarketData.GetType(_blackMarketItemTypeId);

                                // True when the user already owns such an item. It is computed
                                // apart from the price.
                                HaveAdditionalWorker.Set(user.BlackMarket.HasItems(itemType));
                                _itemPrice = user.Shop.GetBlackMarketItemPrice(itemType);
                                AdditionalWorkerPrice.Set(_itemPrice == null ? 0 : (int) _itemPrice.GoldMoney);
                            }
                            return;
                        }
                    }
                    _currentState = States.Disabled;
                    HasAction.Set(false);
                    break;
			}

            // Every state except ReadyForBuy hides the additional-worker option. _currentState is
            // already set here, which RefreshOnNormalized needs for its IsBusy check, and State is
            // published last.
            ShowAdditionalWorker.Set(false);

            RefreshOnNormalized(user);
            State.Set((int) _currentState);
        }

        public void OnBuildingClick()
        {
            using (var userReadContext = AppModel.ReadUser())
            {
                var worker = userReadContext.Workers.Workers[_workerIndex];
                // Opens the info form for the worker's building, and does nothing when the worker
                // has no building.
                if (worker == null || worker.BuildingObject == null)
                    return;

                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(new UserRef<SceneObject>(userReadContext, worker.BuildingObject)));
            }
        }

        private void ShowBuildingShop(bool openWorkersTab = false)
        {
            using (var user = AppModel.ReadUser())
            {
                // Picks the first Standard-kind slot with no building on it. If there is none, no
                // form opens.
                var emptySlot = StaticData.Current.SlotData.Slots.FirstOrDefault(s =>
                    user.Sector.GetBuildingOnSlot(s.Id) == null &&
                    s.KindId == SceneObjectTypes.Info.SlotKindId.Standard);

                if (emptySlot != null)
                {
                    AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
                    {
                        SlotId = emptySlot.Id,
                        TabToOpen = openWorkersTab ? BuildingShopContext.Tabs.Workers : BuildingShopContext.Tabs.Constructions
                    });
                }
            }
        }
        
        private void BoostBuilding()
        {
            UserRef<SceneObject> worker;
            Resources resources = null;
            // The boost price is read only for a crystal boost, while the user context is open.
            // The switch below runs after the context is disposed.
            using (var userReadContext = AppModel.ReadUser())
            {
                var workerInfo = userReadContext.Workers.Workers[_workerIndex];
                if (workerInfo == null || workerInfo.BuildingObject == null) return;

                var sceneObject = workerInfo.BuildingObject;
                worker = new UserRef<SceneObject>(userReadContext, sceneObject);

                if(_actionType == ActionTypes.BoostWithCrystals)
                    resources = userReadContext.Shop.GetInstantObjectBoostPrice(sceneObject);
            }

            // A BuyWorker action type matches no case here, so nothing happens.
            switch (_actionType)
            {
                case ActionTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(worker));
                    break;
                
                case ActionTypes.FreeBoost:
                    new Model.Base.Gameplay.Shop.Commands.BuyBuildingBoostCmd(worker).Execute();
                    break;

                case ActionTypes.BoostWithCrystals:
                    // A missing price, or a false result from MiniBankHelper.CheckAndOpen, stops
                    // here. Otherwise the boost command runs only after the user confirms in the
                    // popup.
                    if (resources == null || !MiniBankHelper.CheckAndOpen(resources))
                        return;

                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                        PurchaseConfirmationContext.State.MakePurchaseConfirmation(resources,
                            new Model.Base.Gameplay.Shop.Commands.BuyBuildingBoostCmd(worker).Execute));                    
                    break;
            }
        }
        private void BuyWorker(bool isAdditionalWorker)
        {
            // A request for an additional worker is ignored unless the option is currently shown.
            if (isAdditionalWorker && !ShowAdditionalWorker.Value)
                return;
            
            ConstructionWorkerHelper.BuyAndUseWorker(isAdditionalWorker, _blackMarketItemTypeId);
        }

        private void UpdateBuyWorkerButton()
        {
            HasAction.Set(true);
            ActionType.Set((int)(_actionType = ActionTypes.BuyWorker));
            ActionText.SetLocalizedValue("controls-actionPanel-build-buyWorkerAction");
        }
        private void UpdateBoostButton(UserReadContext user)
        {
            HasAction.Set(true);
            // Looks at items in BlackMarketItemsByTypeId group 5 with a positive boost time. If
            // the user has bought any of them, the boost opens the item form; otherwise it costs
            // crystals.
            var boostItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[5].Where(item => item.BoostData.TimeSeconds > 0f);
            var hasBought = boostItems.Any(itemType => user.BlackMarket.BoughtItems.FirstOrDefault(item => itemType.Id == (int)item.TypeId) != null);
            ActionType.Set((int)(_actionType = hasBought ? ActionTypes.BoostWithItems : ActionTypes.BoostWithCrystals));
            ActionText.SetLocalizedValue("controls-actionPanel-build-boostAction");
        }

        public void OnImageClick()
        {
            // For a purchasable slot, the image opens the building shop on the Workers tab. Every
            // other state behaves like the action button.
            if (_currentState == States.ReadyForBuy)
            {
                ShowBuildingShop(true);
            }
            else
            {
                OnActionButtonClick();
            }
        }
        
        public void OnActionButtonClick()
        {
            // The Disabled state has no case, so clicks do nothing.
            switch (_currentState)
            {
                case States.ReadyForBuy:
                    BuyWorker(false);
                    break;

                case States.IsBusy:
                    BoostBuilding();
                    break;

                case States.Ready:
                    ShowBuildingShop();
                    break;
            }
        }

        public void OnAdditionalWorkerClick()
        {
            // The additional-worker purchase is possible only in the ReadyForBuy state. BuyWorker
            // then also requires the option to be shown.
            if (_currentState == States.ReadyForBuy)
            {
                BuyWorker(true);
            }
        }
    }
}
