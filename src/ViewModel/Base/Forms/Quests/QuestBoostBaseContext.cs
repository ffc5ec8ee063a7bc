/*
 * Drives a quest's boost button. Subscribe listens for changes to the quest state and, while the
 * quest is not completed, for normalized ticks. Refresh and RefreshOnNormalized both call
 * UpdateBoostInfo, which fills the bindable properties from hooks that subclasses override, and
 * the ticks are dropped once the button is hidden. OnBoostClick reads the price again through
 * GeBoostPrice. It then either runs the subclass's free command or goes to CallPaidBoost, which
 * opens the boost form or, when forced, checks gold through MiniBankHelper before running the buy
 * command. The base hooks return null, so without a subclass the properties are never filled.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using System;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Common.Logging;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Base.Forms.Quests {
    public class QuestBoostBaseContext : RefreshableContext {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private UserRef<QuestState> _questStateRef;
        /// <summary>
        /// The button is only shown when this amount is at most 1.
        /// </summary>
        private readonly int _requiredObjectsAmount;

        public readonly BoolProperty Visibility = new BoolProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly BoolProperty IsEnoughRes = new BoolProperty();
        /// <summary>
        /// True when the price is under 0.01 gold.
        /// </summary>
        public readonly BoolProperty FreeBoost = new BoolProperty(); 
        /// <summary>
        /// True for a paid boost when the user owns no time boost items; clicking then buys
        /// directly instead of opening the boost form.
        /// </summary>
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        protected QuestBoostBaseContext(UserRef<QuestState> questStateRef, int requiredObjectsAmount) {
            _questStateRef = questStateRef;
            _requiredObjectsAmount = requiredObjectsAmount;
        }
        
        protected override void Subscribe(UserReadContext user) {
            // Without a quest or an active app model, no event subscription is made at all.
            if (!AppModel.IsActive || _questStateRef.IsNull) {
                return;
            }
            QuestState questState = _questStateRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            // Completed quests never show the button, so only open quests need the per-tick
            // refresh that re-checks the remaining construction time.
            if (questState.StateId != QuestStateId.Completed) {
                Subscriber.EnableOnNormalized();
            }
        }

        protected override void Refresh(UserReadContext user) {
            if (_questStateRef.IsNull) {
                return;
            }
            UpdateBoostInfo(user, _questStateRef.Get(user), _requiredObjectsAmount);
        }
        
        protected override void RefreshOnNormalized(UserReadContext user) {
            if (_questStateRef.IsNull) {
                return;
            }
            UpdateBoostInfo(user, _questStateRef.Get(user), _requiredObjectsAmount);
            // Once the button is hidden, the ticks stop; they are enabled only in Subscribe.
            if (!Visibility.Value) {
                Subscriber.DisableOnNormalized();
            }
        }

        protected virtual ConstructionObjInfo GetConstructionInfo(UserReadContext user) {
            return null;
        }

        protected virtual Resources GetBoostPrice(UserReadContext user) {
            return null;
        }

        protected virtual BoostTypeId? GetBoostTypeId() {
            return null;
        }

        protected virtual void CallFreeBoostCmd(BoostTypeId boostTypeId) {
        }

        protected virtual Resources GeBoostPrice(UserReadContext user) {
            return new Resources();
        }
        
        protected virtual BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId) {
            return null;
        }

        protected virtual BoostContext.State GetBoostContextState() {
            return null;
        }

        /// <summary>
        /// Stops at the first missing input. No construction info leaves every property unchanged,
        /// a hidden button updates only Visibility, and a null price leaves the price, flag and
        /// text fields unchanged.
        /// </summary>
        public void UpdateBoostInfo(UserReadContext user, QuestState questState, int requiredObjectsAmount) {
            var constructionObjInfo = GetConstructionInfo(user);
            if (constructionObjInfo == null) {
                return;
            }
            var isVisible = GetBoostButtonVisibility(questState.StateId, constructionObjInfo, requiredObjectsAmount);
            Visibility.Set(isVisible);
            if (!isVisible) {
                return;
            }
            var buildingPrice = GetBoostPrice(user);
            if (buildingPrice == null) {
                return;
            }
            var isFreeBoost = CheckIsBoostFree(buildingPrice);
            var isForceBoost = CheckIsForceBoost(user, isFreeBoost);
            FreeBoost.Set(isFreeBoost);
            ForceBoost.Set(isForceBoost);
            // The text choice follows the free flag, so a zero-gold price shows the free-boost
            // label.
            ButtonText.SetLocalizedValue(!isFreeBoost ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
            Price.Set(buildingPrice.GoldMoney);
            // Compares the whole gold balance with the price, e.g. 40 gold against a price of 50
            // gives false.
            IsEnoughRes.Set(user.Resources.Raw.GoldMoney >= buildingPrice.GoldMoney);
            Visibility.Set(GetBoostButtonVisibility(questState.StateId, constructionObjInfo, requiredObjectsAmount));
        }

        /// <summary>
        /// Example: a quest not completed, with construction in progress, 30 s left and 1 required
        /// object, gives visible; 0 s left or 2 required objects gives hidden.
        /// </summary>
        private static bool GetBoostButtonVisibility(QuestStateId questStateId, ConstructionObjInfo constructionObjInfo, int requiredObjectsAmount) {
            var buildingIsInProgress = constructionObjInfo != null && constructionObjInfo.IsInProgress;
            var leftConstructionTimeIsPositive = constructionObjInfo?.LeftTime != null && constructionObjInfo.LeftTime.Value.TotalSeconds > 0;
            return questStateId != QuestStateId.Completed && buildingIsInProgress && leftConstructionTimeIsPositive && requiredObjectsAmount <= 1;
        }
        
        private static bool CheckIsBoostFree(Resources price) {
            // A null price is never free, so the click path treats it as paid; a price of 0.004
            // counts as free, while 0.01 does not.
            return price != null && Math.Abs(price.GoldMoney) < 0.01;
        }
        
        private static bool CheckIsForceBoost(UserReadContext user, bool isFreeBoost) {
            // With time boost items among the black-market purchases, a paid click opens the boost
            // form instead of buying at once.
            return !isFreeBoost && !BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems);
        }

        private void CallPaidBoost(Resources boostPrice, bool isForceBoost, BoostTypeId boostTypeId) {
            if (!isForceBoost) {
                AppViewModel.Forms.Open(FormType.BoostForm, GetBoostContextState());
                return;
            }
            var buyBoostCmd = GetBuyBoostCmd(boostPrice, boostTypeId);
            if (buyBoostCmd == null) {
                return;
            }
            // The buy command runs only from the mini-bank OK callback, after the mini-bank has
            // validated the price.
            var miniBankValidateParams = new MiniBankHelper.Params {
                Price = boostPrice,
                OnOkCallback = buyBoostCmd.Execute,
            };

            MiniBankHelper.ValidatePurchase(miniBankValidateParams);
        }

        public void OnBoostClick() {
            if (!AppModel.IsActive) {
                return;
            }
            var boostTypeId = GetBoostTypeId();
            // A null boost type means the subclass offers no boost, so the click is logged at
            // debug level and ignored.
            if (boostTypeId == null) {
                Log.Debug("Uncommon BoostTypeId in QuestBoostBaseContext");
                return;
            }
            Resources boostPrice;
            bool isFreeBoost;
            bool isForceBoost;
            // The price and flags are read inside the using block, so the user context is disposed
            // before any command runs or any form opens.
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent()) {
                boostPrice = GeBoostPrice(user);
                isFreeBoost = CheckIsBoostFree(boostPrice);
                isForceBoost = CheckIsForceBoost(user, isFreeBoost);
            }
            if (isFreeBoost) {
                CallFreeBoostCmd(boostTypeId.Value);
            } else {
                CallPaidBoost(boostPrice, isForceBoost, boostTypeId.Value);
            }
        }
    }
}
