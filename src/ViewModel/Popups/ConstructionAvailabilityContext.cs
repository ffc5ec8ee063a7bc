/*
 * Tells the user that another object of the same group is already under construction or research,
 * and offers an instant boost or the purchase of a disabled construction worker. Set only marks
 * the popup dirty, so the real work happens in Refresh. Refresh finds the object in progress,
 * keeps a reference to it, and fills the title, worker offer, recommendation and boost cost.
 * RefreshOnNormalized then updates the boost button and the remaining time on each normalized
 * tick. When the tracked object changes or stops having a left time, it marks the popup dirty
 * again. The fields Refresh sets are later read by OnBoostClick.
 */
using System;
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;

namespace Assets.ViewModel.Popups
{
    public class ConstructionAvailabilityContext : PopupContextRefreshable<ConstructionAvailabilityContext.State>
    {
        public class State
        {
            /// <summary>
            /// This is the object the user tried to start, and it must be set. Refresh throws if
            /// the reference is null.
            /// </summary>
            public UserRef<SceneObject> CurrentSceneObjectRef;
        }

        /// <summary>
        /// This is the object actually in progress. It stays a null reference until Refresh finds
        /// one, and both RefreshOnNormalized and OnBoostClick do nothing while it is null.
        /// </summary>
        private UserRef<SceneObject> _soInProgressRef;
        /// <summary>
        /// The boost price is captured in Refresh. When it is null the boost fields are never
        /// filled, and SetBoostButtonInfo returns early.
        /// </summary>
        private Resources _boostCost;
        /// <summary>
        /// This counts bought black-market items that are boosts. It stays null if Refresh returned
        /// before counting, which matters in OnBoostClick.
        /// </summary>
        private int? _boughtAccelerationBoostsCount;
        private bool _isBuilding;
        private bool _isFree;

        public readonly StringProperty LeftTime = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Reccomendation = new StringProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly StringProperty WorkerPrice = new StringProperty();
        public readonly IntProperty FreeBoost = new IntProperty();
        public readonly BoolProperty DisabledWorkerExistance = new BoolProperty();
        public readonly BoolProperty BoostCostVisibility = new BoolProperty();

        protected override void Set()
        {
            // The whole fill is deferred to Refresh, which reads the user.
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null)
                return;

            if (CurrentState.CurrentSceneObjectRef.IsNull)
                throw new Exception("UserRef for sceneObject wasn't set in BuildingConstructionPopup");

            var baseSo = CurrentState.CurrentSceneObjectRef.Get(user);

            SceneObject so = null;
            // For a technology, the fastest researching technology of any kind is used. For a
            // building, an in-progress building of the same group as the requested type is used.
            // Any other kind leaves so null, and the popup closes below.
            if (baseSo.IsTechnology)
            {
                so = user.Buying.GetTheFastestResearchingTecnology();
            }
            else if (baseSo.IsBuilding)
            {
                so = user.Sector.GetBuildingOfSameGroupInProgress(baseSo.Type);
            }

            // If nothing is in progress or it has no remaining time, there is nothing to explain.
            // The popup logs a warning and closes.
            if (so == null || !so.ConstructionInfo.LeftTime.HasValue)
            {
                UnityEngine.Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no sceneObject of same group in progress");
                ClosePopup();
                return;
            }

            _soInProgressRef = new UserRef<SceneObject>(user, so);
            _isBuilding = so.IsBuilding;

            SetTitleText(so);

            // The worker offer is looked up from the requested type, not from the object in
            // progress.
            WorkerInfo disabledWorker = GetDisabledWorker(user, baseSo.Type);
            DisabledWorkerExistance.Set(disabledWorker != null);
            if (disabledWorker != null)
                WorkerPrice.Set(disabledWorker.Price.GoldMoney);

            SetRecommendationText(baseSo, disabledWorker);

            _boostCost = user.Shop.GetInstantObjectBoostPrice(so);
            // With no instant price, the boost text, cost and visibility keep their previous
            // values.
            if (_boostCost == null)
                return;

            SetBoostButtonInfo(user, so);

            // Each bought item's Id is resolved to a black-market type. Items with no type, or
            // with a type without BoostData, are not counted.
            _boughtAccelerationBoostsCount =
                user.BlackMarket.BoughtItems.Select(item => StaticData.Current.BlackMarketData.GetType((int) item.Id))
                    .Count(boost => boost != null && boost.BoostData != null);

            // The cost is visible only when no boosts were bought and the gold cost, truncated to
            // int, is nonzero. For example, a cost of 0.6 truncates to 0 and is hidden.
            BoostCostVisibility.Set(_boughtAccelerationBoostsCount == 0 && (int) _boostCost.GoldMoney != 0);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_soInProgressRef.IsNull)
                return;

            var so = _soInProgressRef.Get(user);
            // The in-progress object is looked up again and compared with the tracked one. A
            // different object, such as a newly fastest technology, or a finished one makes
            // Refresh rebuild everything.
            var baseSo = CurrentState.CurrentSceneObjectRef.Get(user);
            // The boost button is updated before the check, so it is refreshed even on a tick that
            // ends in MarkAsDirty.
            SetBoostButtonInfo(user, so);
            var trackedSo = so;

            if (baseSo.IsTechnology)
            {
                so = user.Buying.GetTheFastestResearchingTecnology();
            }
            else if (baseSo.IsBuilding)
            {
                so = user.Sector.GetBuildingOfSameGroupInProgress(baseSo.Type);
            }

            if (so == null || so != trackedSo || so.ConstructionInfo == null || !so.ConstructionInfo.LeftTime.HasValue)
            {
                MarkAsDirty();
                return;
            }

            string text = DateFormatHelper.GetDateTimeString(so.ConstructionInfo.LeftTime.Value, DateFormatModes.Full);
            LeftTime.Set(text);
        }

        private void SetBoostButtonInfo(UserReadContext user, SceneObject so)
        {
            Resources boostCost = user.Shop.GetInstantObjectBoostPrice(so);
            if (boostCost == null || _boostCost == null)
                return;
            // Free is decided from the current price, where at most double.Epsilon means free, and
            // FreeBoost exposes it as 1 or 0. The displayed cost uses _boostCost from the last
            // Refresh, formatted without decimals, so 12.4 shows as "12".
            _isFree = boostCost.GoldMoney <= double.Epsilon;
            FreeBoost.Set(Convert.ToInt32(_isFree));
            BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));

            BoostText.SetLocalizedValue(_isFree ? "forms-techInfo-freeBoost" : "forms-techInfo-boost");
        }

        private WorkerInfo GetDisabledWorker(UserReadContext user, SceneObjectType sot)
        {
            // Because && binds tighter than ||, this returns null for a non-building, for a
            // building whose BuildingInfo exists and is not functional, or for type Id 800. A null
            // BuildingInfo still gets the offer.
            if (!sot.IsBuilding || sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional || sot.Id == 800)
                return null;

            return GetWorkerInfo(user);
        }

        private WorkerInfo GetWorkerInfo(UserReadContext user)
        {
            // This is the first worker in Disabled state, or null when every worker is active.
            return
                user.Workers.Workers.FirstOrDefault(worker => worker.State == WorkerState.Disabled);
        }

        private void SetTitleText(SceneObject so)
        {
            string locKey = string.Empty;
            // A building gets the construction title when it is not built yet, or when it is at
            // level 1 with a LocalStorage. Otherwise it gets the upgrade title. A technology at
            // level 0 gets the construction title, and any other level gets the upgrade title.
            if (so.IsBuilding)
                locKey = !so.IsBuilt || (so.Level == 1 && so.BuildingInfo.LocalStorage != null)
                             ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction"
                             : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade";
            else if (so.IsTechnology)
                locKey = so.Level == 0
                             ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction"
                             : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade";

            // The tags are literal text. For a type named Farm, the title becomes "[FFF0CA]" +
            // text with "[-]Farm[FFF0CA]" inserted + "[-]".
            string name = string.Format(
                "[-]{0}[FFF0CA]",
                so.Type.Name);

            string bodyText = Localizer.Instance.Localize(locKey, name);

            Title.Set(string.Format("[FFF0CA]{0}[-]", bodyText));
        }

        private void SetRecommendationText(SceneObject so, WorkerInfo worker)
        {
            string locKey = string.Empty;
            // The recommendation follows the requested object and the worker found for it, not the
            // object in progress.
            if (so.IsBuilding)
                locKey = worker != null
                             ? "popups-buildingConstruction-accelerateOrBuyWorker"
                             : "popups-buildingConstruction-accelerate";
            else if (so.IsTechnology)
                locKey = "popups-buildingConstruction-accelerateTechnology";

            Reccomendation.Set(Localizer.Instance.Localize(locKey));
        }

        public void ClosePopup()
        {
            Close();
        }

        public void OnBuyWorker()
        {
            // The popup closes first, and the worker is then read again from the user. It may be
            // gone by now, in which case nothing further happens.
            ClosePopup();

            WorkerInfo workerInfo;
            using (var user = AppModel.ReadUser())
            {
                workerInfo = GetWorkerInfo(user);
            }

            if (workerInfo == null || workerInfo.Price == null)
                return;

            // A false result from MiniBankHelper.CheckAndOpen stops the purchase before any
            // confirmation is shown.
            var sufficient = MiniBankHelper.CheckAndOpen(workerInfo.Price);
            if (!sufficient)
                return;

            string message = Localizer.Instance.Localize("forms-buildingShop-workers_buyAlert",
                                                          workerInfo.Price == null ? 0 : (int) workerInfo.Price.GoldMoney);

            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Yes | DialogResult.No, true, (DialogResult result) =>
            {
                if (result == DialogResult.Yes)
                {
                    // The worker is bought only on Yes.
                    new BuyConstructionWorkerCmd().Execute();
                }
            });
        }

        public void OnBoostClick()
        {
            if (_soInProgressRef.IsNull)
                return;

            // If the boost is paid and the user owns boosts, the boost form opens instead. A null
            // count also satisfies != 0, so it takes this path too.
            if (!_isFree && _boughtAccelerationBoostsCount != 0)
            {
                ClosePopup();
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_soInProgressRef));
                return;
            }
            
            // Otherwise an instant boost is bought directly, as a building boost or a craft boost.
            // The UI is blocked, and the popup closes once the command starts.
            var boostType = _isBuilding ? BoostTypeId.BuildingBoost : BoostTypeId.CraftBoost;

            new BuyBoostCmd(boostType, _soInProgressRef/*userRef*/, null/*amount*/)
                .BlockUi()
                .IfStarting(cmd => ClosePopup())
                .Execute();
        }
    }
}
