using Assets.Dependencies.Logging;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Assets.Model.Common.Logging;
using Resources = Assets.Model.Gameplay.Common.Resources;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// Popup for a construction already in progress. State selects one of three targets: a scene
    /// object, a dragon ability or an alliance city technology, checked in that order.
    /// </summary>
    public class ConstructionAvailabilityContext : PopupContextRefreshable<ConstructionAvailabilityContext.State>
    {
        UserRef<SceneObject> _soInProgressRef;
        UserRef<Ability> _abililityInProgressRef;
        Resources _boostCost;

        public readonly BoolProperty WorkerBuyingAvailable = new BoolProperty();

        SceneObject _sceneObject;
        bool _isHasDisabledWorker;
        public readonly StringProperty LeftTime = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Reccomendation = new StringProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly StringProperty WorkerPrice = new StringProperty();
        public readonly IntProperty FreeBoost = new IntProperty();
        public readonly BoolProperty DisabledWorkerExistance = new BoolProperty();
        public readonly BoolProperty BoostCostVisibility = new BoolProperty();
        bool? _hasBoughtAccelerationBoosts;

        bool _isBuilding;
        bool _isFree;

        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Only one branch runs. A scene object ref wins over AbilityType, and AbilityType wins
        /// over the alliance tech type, so callers should set just one of them.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null)
            {
                return;
            }

            if (!CurrentState.CurrentSceneObjectRef.IsNull)
            {
                RefreshForSceneObject(user);
            }
            else if (CurrentState.AbilityType != null)
            {
                RefreshForAbility(user);
            }
            else if (CurrentState.AllianceCityTechnologyType != null)
            {
                RefreshForAllianceCityTech(user);
            }
            else
            {
                Log.Error("UserRef for sceneObject/abilityRef wasn't set in BuildingConstructionPopup");
                return;
            }

            // For scene objects and abilities, the gold price is hidden once the user owns any
            // black market item with a positive boost time. Clicking boost then opens the boost
            // form instead of buying.
            if (!CurrentState.CurrentSceneObjectRef.IsNull || CurrentState.AbilityType != null)
            {
                _hasBoughtAccelerationBoosts = user.BlackMarket.GetItemsCount((id, box) =>
                {
                    var blackMarketItem = StaticData.Current.BlackMarketData.GetType(id);
                    return blackMarketItem != null && blackMarketItem.BoostData != null && blackMarketItem.BoostData.TimeSeconds > 0;
                }) > 0;

                // _boostCost can still be null here when the refresh method returned early on a
                // null price, so it is checked before use.
                BoostCostVisibility.Set(!_hasBoughtAccelerationBoosts.Value && _boostCost != null && (int)_boostCost.GoldMoney != 0);
            }
            else if (CurrentState.AllianceCityTechnologyType != null)
            {
                // Owned boost items are never checked for alliance city tech. OnBoostClick also
                // always takes the direct purchase path for it.
                BoostCostVisibility.Set(_boostCost != null && (int)_boostCost.GoldMoney != 0);
            }

            RefreshOnNormalized(user);
        }

        private void RefreshForAllianceCityTech(UserReadContext user)
        {
            var tech = user.Alliance.City.Technology.ResearchingTechnologies.FirstOrDefault(
                    technology => technology.TypeId == CurrentState.AllianceCityTechnologyType.Id);
            if (tech == null || !tech.ConstructionObjInfo.LeftTime.HasValue)
            {
                Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no ability of same group in progress");
                ClosePopup();
                return;
            }

            SetTitleText(tech);
            Reccomendation.Set(Localizer.Instance.Localize("popups-buildingConstruction-boostCityTech"));
            _isBuilding = false;
            DisabledWorkerExistance.Set(false);
            WorkerPrice.Set(0);
            WorkerBuyingAvailable.Set(false);

            _boostCost = user.Shop.GetInstantAllianceTechPrice(tech);
            if (_boostCost == null)
            {
                return;
            }
            SetBoostButtonInfo(user, tech);
        }

        private void RefreshForAbility(UserReadContext user)
        {
            // This takes the first ability in progress, whatever AbilityType the state holds. The
            // ref is stored before the null check, so it may wrap null.
            var ability = user.Dragon.Abilities.FirstOrDefault(ability1 => ability1.ConstructionInfo.IsInProgress);
            _abililityInProgressRef = new UserRef<Ability>(user, ability);
            if (ability == null || !ability.ConstructionInfo.LeftTime.HasValue)
            {
                Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no ability of same group in progress");
                ClosePopup();
                return;
            }

            SetTitleText(ability);
            Reccomendation.Set(Localizer.Instance.Localize("popups-buildingConstruction-boostAbility"));
            _isBuilding = false;
            // This clears any scene object ref from an earlier refresh so that the ability path
            // wins in RefreshOnNormalized and OnBoostClick.
            _soInProgressRef.Reset();
            DisabledWorkerExistance.Set(false);
            WorkerPrice.Set(0);
            WorkerBuyingAvailable.Set(false);

            _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.TypeId);
            if (_boostCost == null)
            {
                return;
            }
            SetBoostButtonInfo(user, ability);
        }

        private void RefreshForSceneObject(UserReadContext user)
        {
            // The object the popup was opened for can differ from the object actually in progress.
            // This one drives the worker offer, the recommendation text and the close triggers.
            _sceneObject = CurrentState.CurrentSceneObjectRef.Get(user);

            SceneObject objectInProgress = null;
            if (_sceneObject.IsTechnology)
            {
                objectInProgress = user.Buying.GetTheFastestResearchingTecnology();
            }
            else if (_sceneObject.IsBuilding)
            {
                objectInProgress = user.Sector.GetBuildingOfSameGroupInProgress(_sceneObject.Type);
            }

            if (objectInProgress == null || !objectInProgress.ConstructionInfo.LeftTime.HasValue)
            {
                Debug.LogWarning("Tried to open ConstructionAvailabilityContext, but no sceneObject of same group in progress");
                ClosePopup();
                return;
            }
            _soInProgressRef = new UserRef<SceneObject>(user, objectInProgress);
            _isBuilding = objectInProgress.IsBuilding;

            SetTitleText(objectInProgress);
            var worker = GetDisabledWorker(user, _sceneObject.Type);
            _isHasDisabledWorker = worker != null;
            DisabledWorkerExistance.Set(_isHasDisabledWorker);
            if (_isHasDisabledWorker)
            {
                WorkerPrice.Set(worker.Price != null ? worker.Price.GoldMoney.ToString() : string.Empty);
            }
            // A worker can only be bought for buildings. A disabled worker found for a technology
            // still sets DisabledWorkerExistance.
            WorkerBuyingAvailable.Set(_sceneObject.IsBuilding && _isHasDisabledWorker);
            SetRecommendationText(_sceneObject, _isHasDisabledWorker);

            _boostCost = user.Shop.GetInstantObjectBoostPrice(objectInProgress);
            if (_boostCost == null)
            {
                return;
            }

            SetBoostButtonInfo(user, objectInProgress);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ConstructionObjInfo constructionInfo = null;

            // The branch order matches OnBoostClick: scene object, then ability, then alliance
            // tech. The else branch assumes AllianceCityTechnologyType is set.
            if (!_soInProgressRef.IsNull)
            {
                var soInProgress = _soInProgressRef.Get(user);
                var sceneObject = CurrentState.CurrentSceneObjectRef.Get(user);
                var trackedSo = soInProgress;

                if (sceneObject.IsTechnology)
                {
                    // The object in progress is looked up again on each refresh, so the timer
                    // follows whichever object is now fastest or of the same group. The popup
                    // closes when none remains.
                    soInProgress = user.Buying.GetTheFastestResearchingTecnology();
                }
                else if (sceneObject.IsBuilding)
                {
                    soInProgress = user.Sector.GetBuildingOfSameGroupInProgress(sceneObject.Type);
                }

                if (soInProgress == null)
                {
                    ClosePopup();
                    return;
                }

                // Another object of the group now runs: a full Refresh tracks it.
                if (soInProgress != trackedSo)
                {
                    MarkAsDirty();
                    return;
                }

                SetBoostButtonInfo(user, soInProgress);
                constructionInfo = soInProgress.ConstructionInfo;
            }
            else if (!_abililityInProgressRef.IsNull)
            {
                var abilityInProgress = _abililityInProgressRef.Get(user);
                if (abilityInProgress == null)
                {
                    ClosePopup();
                    return;
                }

                SetBoostButtonInfo(user, abilityInProgress);

                constructionInfo = abilityInProgress.ConstructionInfo;
            }
            else
            {
                var dataInProgress = user.Alliance.City.Technology.ResearchingTechnologies.FirstOrDefault(
                    technology => technology.TypeId == CurrentState.AllianceCityTechnologyType.Id);
                if (dataInProgress == null)
                {
                    ClosePopup();
                    return;
                }

                SetBoostButtonInfo(user, dataInProgress);
                constructionInfo = dataInProgress.ConstructionObjInfo;
            }

            // The popup also closes when the construction has just finished but the object still
            // exists.
            if (constructionInfo == null || !constructionInfo.IsInProgress)
            {
                ClosePopup();
                return;
            }
            var timeString = FormatHelper.GetDateTimeString(constructionInfo.LeftTime.Value, DateFormatModes.ThreeValues, false);
            LeftTime.Set(timeString);
        }

        private void SetBoostButtonInfo(UserReadContext user, SceneObject so)
        {
            var serverPrice = user.Shop.GetInstantObjectBoostPrice(so);
            // A server price at or below double.Epsilon, such as 0, counts as a free boost. The
            // shown cost still comes from _boostCost, which was taken at the last full Refresh.
            _isFree = serverPrice.GoldMoney <= double.Epsilon;

            FreeBoost.Set(Convert.ToInt32(_isFree));
            // "F0" rounds to whole gold, for example 12.6 shows as "13".
            BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
            BoostText.SetLocalizedValue(!_isFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
        }

        private void SetBoostButtonInfo(UserReadContext user, Ability ability)
        {
            var serverPrice = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, ability.TypeId);
            _isFree = serverPrice.GoldMoney <= double.Epsilon;

            FreeBoost.Set(Convert.ToInt32(_isFree));
            BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
            BoostText.SetLocalizedValue(!_isFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
        }

        private void SetBoostButtonInfo(UserReadContext user, AllianceCityTechnology tech)
        {
            var serverPrice = user.Shop.GetInstantAllianceTechPrice(tech);
            _isFree = serverPrice.GoldMoney <= double.Epsilon;

            FreeBoost.Set(Convert.ToInt32(_isFree));
            BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
            BoostText.SetLocalizedValue(!_isFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
        }

        private WorkerInfo GetDisabledWorker(UserReadContext user, SceneObjectType sot)
        {
            // No worker is offered for types that are not buildings, for non-functional buildings,
            // or for type Id 800.
            if (!sot.IsBuilding ||
                sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional ||
                sot.Id == 800)
            {
                return null;
            }
            return GetWorkerInfo(user);
        }

        protected virtual WorkerInfo GetWorkerInfo(UserReadContext user)
        {
            var workers = user.Workers.Workers;
            // This returns the first disabled worker, or null when every worker is enabled.
            return workers.FirstOrDefault(worker => worker.State == WorkerState.Disabled);
        }

        protected virtual void SetTitleText(SceneObject so)
        {
            var key = string.Empty;

            if (so.IsBuilding)
            {
                // A built building counts as an upgrade unless it is level 1 with a LocalStorage.
                // That case is still titled as construction.
                key = (so.IsBuilt && (so.Level != 1 || so.BuildingInfo.LocalStorage == null)) ?
                    "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction";
            }
            else if (so.IsTechnology)
            {
                // A technology at level 0 counts as a first research, and any other level counts
                // as an upgrade.
                key = so.Level != 0 ?
                    "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction";
            }

            Name.Set(so.Type.Name);
            Title.SetLocalizedValue(key);
        }

        protected virtual void SetTitleText(Ability ability)
        {
            var key = ability.ConstructionInfo.Level != 0 ?
                "popups-buildingConstruction-abilityUpgrade" : "popups-buildingConstruction-abilityConstruction";

            Name.Set(ability.AbilityType.Name);
            Title.SetLocalizedValue(key);
        }

        protected virtual void SetTitleText(AllianceCityTechnology tech)
        {
            var key = tech.ConstructionObjInfo.Level != 0 ?
                "popups-buildingConstruction-allianceCityTechUpgrade" : "popups-buildingConstruction-allianceCityTechConstruction";

            Name.Set(tech.Type.Name);
            Title.SetLocalizedValue(key);
        }

        protected virtual void SetRecommendationText(SceneObject so, bool hasDisabledWorker)
        {
            var key = string.Empty;
            if (so.IsBuilding)
            {
                key = hasDisabledWorker ? "popups-buildingConstruction-accelerateOrBuyWorker" : "popups-buildingConstruction-accelerate";
            }
            else if (so.IsTechnology)
            {
                key = "popups-buildingConstruction-accelerateTechnology";
            }
            Reccomendation.Set(Localizer.Instance.Localize(key));
        }

        public void OnClose()
        {
            ClosePopup();
        }

        public virtual void OnBuyWorker()
        {
            ClosePopup();
            // The not-enough-workers trigger is passed as a callback only while triggers are
            // enabled.
            Action constructionNotEnoughWorkers = AppModel.Triggers.Enabled ? AppModel.Triggers.NotEnoughConstructionWorkers : (Action)null;
            ConstructionWorkerHelper.BuyAndUseWorker(false, -1, constructionNotEnoughWorkers);
        }

        public void OnBoostClick()
        {
            // Buying directly happens when the boost is free, when owned boost items were never
            // computed or none are owned, or for alliance tech. Otherwise the boost form opens so
            // owned items can be used.
            if (_isFree || !_hasBoughtAccelerationBoosts.HasValue || !_hasBoughtAccelerationBoosts.Value || CurrentState.AllianceCityTechnologyType != null)
            {
                // If gold is short, the missing resources popup replaces this one and nothing is
                // bought.
                var overlayOpened = MiniBankHelper.TryOpenMissingResourcesPopup(_boostCost, null);

                if (overlayOpened)
                {
                    ClosePopup();
                    return;
                }

                BuyBoostCmd buyBoostCmd;
                if (!_abililityInProgressRef.IsNull && _soInProgressRef.IsNull)
                {
                    // The ability is used only when no scene object is set, the same order as
                    // RefreshOnNormalized.
                    buyBoostCmd = new BuyAbilityBoostCmd(_abililityInProgressRef);
                }
                else if (!_soInProgressRef.IsNull)
                {
                    buyBoostCmd =
                        _isBuilding
                            ? (BuyBoostCmd)new BuyBuildingBoostCmd(_soInProgressRef)
                            : new BuyTechnologyBoostCmd(_soInProgressRef);
                }
                else
                {
                    if (CurrentState.AllianceCityTechnologyType != null)
                    {
                        var boostCmd = new BoostTechnologyUpgradeCmd(CurrentState.AllianceCityTechnologyType.Id);
                        boostCmd.BlockUi().IfStarting(cmd => ClosePopup()).Execute();
                        return;
                    }
                    else
                    {
                        Log.Error("References are nulls");
                        return;
                    }
                }

                // The popup closes only once the command actually starts.
                buyBoostCmd.BlockUi().IfStarting(cmd => ClosePopup()).Execute();
            }
            else
            {
                ClosePopup();
                // This branch is reached only for a scene object or an ability, because alliance
                // tech always buys directly.
                AppViewModel.Forms.Open(FormType.BoostForm, !_soInProgressRef.IsNull
                    ? new BoostContext.State(_soInProgressRef)
                    : new BoostContext.State(_abililityInProgressRef));
            }
        }

        public override void OnClosed()
        {
            base.OnClosed();
            // Triggers fire only when the popup was opened for a scene object.
            if (_sceneObject == null || !AppModel.Triggers.Enabled)
            {
                return;
            }
            if (_sceneObject.IsBuilding && _isHasDisabledWorker)
            {
                AppModel.Triggers.NotEnoughConstructionWorkers();
            }
            if (_sceneObject.IsTechnology)
            {
                AppModel.Triggers.OtherTechIsInProgress();
            }
        }

        public class State
        {
            public UserRef<SceneObject> CurrentSceneObjectRef;
            public AbilityType AbilityType;
            public AllianceCityTechnologyType AllianceCityTechnologyType;
        }
    }
}
