/*
 * Runs the upgrade and construction control for one scene object: it fills bindable properties for
 * the view and handles the action, cancel and boost clicks. SetSceneObjectForUpgrade targets an
 * existing object. SetSceneObjectForContruct targets a type to build on a slot, optionally
 * replacing a robot. Subscribe resolves the object, using a buying placeholder when only a type is
 * known, and listens to its change events. Refresh and RefreshOnNormalized recompute _state in
 * RefreshState, then fill properties through RefreshFull, RefreshSimple and RefreshAnimation.
 * Click handlers first check availability, then send shop commands and move the tutorial wizard
 * when a command starts.
 */
using System;
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Popups;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Controls
{
    public class UpgradeObjectContext : RefreshableContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly Property<bool> ProgressVisibility = new Property<bool>();
        public readonly Property<bool> UpgradeControllVisibility = new Property<bool>();
        public readonly Property<bool> CancelVisibility = new Property<bool>();
        public readonly Property<bool> BoostVisability = new Property<bool>();
        public readonly Property<bool> FreeBoost = new Property<bool>();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly FloatProperty WorkProgress = new FloatProperty();
        public readonly FloatProperty ConstructionLeftSeconds = new FloatProperty();
        public readonly StringProperty ActionButtonText = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly StringProperty DurationText = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty IsUpgradable = new BoolProperty();
        public readonly BoolProperty IsEnoughRes = new BoolProperty();
        public readonly BoolProperty ActionButtonVisibility = new BoolProperty();
        public readonly BoolProperty IsUnlocked = new BoolProperty();
        public readonly BoolProperty DurationTextVisibility = new BoolProperty();

        private bool _isBroken;
        private bool _isBuilding;
        /// <summary>
        /// Chosen by RefreshState on every full refresh; RefreshFull and RefreshSimple branch on
        /// it, so it must be set before they run.
        /// </summary>
        private State _state;
        private bool _isDefensive;
        /// <summary>
        /// Object being shown. In construct mode it is empty until Subscribe fills it with the
        /// buying placeholder for _typeToBuild.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef;

        /// <summary>
        /// Type to build or to turn a robot into; null in upgrade mode.
        /// </summary>
        private SceneObjectType _typeToBuild;
        private int? _slotId;

        /// <summary>
        /// True when the next level has a nonzero construction time; it gates the progress bar.
        /// </summary>
        private bool _notImmidiateConstruction;
        /// <summary>
        /// Last InProgress value pushed by RefreshAnimation; it makes that method act only on a
        /// change.
        /// </summary>
        private bool _wereInProgress;

        /// <summary>
        /// Set while a free boost command runs; it blocks further boost and cancel clicks until the
        /// command finishes.
        /// </summary>
        private bool _isBoostProcessInProgress;
        /// <summary>
        /// Price last read in RefreshSimple; OnBoostClick reuses it for the mini bank check and the
        /// purchase confirmation.
        /// </summary>
        private Resources _boostCost;
        /// <summary>
        /// Robot that the chosen type will replace; when set, the action click upgrades this robot
        /// instead of buying a new object.
        /// </summary>
        private UserRef<SceneObject> _currentRobotRef;
        /// <summary>
        /// True in construct mode without a robot to replace; the action click then buys a new
        /// building on _slotId.
        /// </summary>
        private bool _isConstructGoing;

        /// <summary>
        /// Raised from CallBuyCmd when a purchase starts, after the control has switched to
        /// tracking the bought object.
        /// </summary>
        public event Action<UserReadContext, SceneObject> OnSceneObjectConstructionStarted;

        /// <summary>
        /// Switches to upgrade mode: type and robot are cleared so OnActionClick takes the plain
        /// upgrade path, and the resubscribe makes Subscribe run again against the new reference.
        /// </summary>
        public void SetSceneObjectForUpgrade(UserRef<SceneObject> sceneObjectRef)
        {
            _typeToBuild = null;
            _isConstructGoing = false;
            _sceneObjectRef = sceneObjectRef;
            _currentRobotRef.Reset();
            MarkAsDirtyAndResubscribe();
            IsUpgradable.Set(true);
        }

        /// <summary>
        /// Switches to construct mode. The object reference is cleared so Subscribe asks
        /// user.Buying for a placeholder of the type. _isConstructGoing is true only without a
        /// robot; with one, the action click takes the replace path instead of buying.
        /// </summary>
        public void SetSceneObjectForContruct(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
        {
            _sceneObjectRef.Reset();
            _isConstructGoing = currentSotRef.IsNull;
            _slotId = slotId;
            _typeToBuild = type;
            _currentRobotRef = currentSotRef;
        }

        /// <summary>
        /// If there is neither an object nor a type, it returns without subscribing, so nothing
        /// refreshes. A resolved placeholder is stored in the reference so that later Get calls
        /// return the same object.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            SceneObject sceneObject;
            if (_sceneObjectRef.IsNull)
            {
                if (_typeToBuild == null)
                    return;
                sceneObject = user.Buying.GetBuyingObject(_typeToBuild);
                _sceneObjectRef.Set(user, sceneObject);
            }
            else
            {
                sceneObject = _sceneObjectRef.Get(user);
            }

            Subscriber.Enable(sceneObject.Buyable.OnChanged);
            Subscriber.Enable(user.Sector.OnBuildingsRemoved);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// An object that no longer resolves (for example after a building removal event) ends all
        /// subscriptions instead of refreshing.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject == null)
            {
                Subscriber.Unsubscribe();
                return;
            }
            _isDefensive = sceneObject.Type.BuildingInfo.IsDefensive;

            RefreshObject(user, sceneObject);

            // Reset so the RefreshAnimation call below pushes progress values again whenever the
            // object is in progress.
            _wereInProgress = false;
            // Example: NextLevel 3 with 60 construction seconds gives true; NextLevel 0 gives
            // false without reading any level info.
            _notImmidiateConstruction =
                sceneObject.NextLevel > 0 &&
                sceneObject.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(sceneObject.NextLevel).ConstructionSeconds != 0;

            RefreshAnimation(sceneObject);

            // Shown while a further level exists, or while a building's construction is still
            // running.
            UpgradeControllVisibility.Set(sceneObject.NextLevel > 0 || (sceneObject.BuildingInfo != null && sceneObject.ConstructionInfo.IsInProgress));

            IsUnlocked.Set(sceneObject.Buyable.MissingObjects==null);
        }

        /// <summary>
        /// Called on periodic ticks while they are enabled. Construct mode has no real object, so
        /// ticks are switched off there.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_isConstructGoing)
            {
                Subscriber.DisableOnNormalized();
                return;
            }
            
            var sceneObject = _sceneObjectRef.Get(user);
            // While a timer is active, only the time, boost and animation values are refreshed.
            // Otherwise a full RefreshObject runs, which also turns the ticks off once nothing is
            // in progress.
            if (sceneObject.ConstructionInfo.IsStartingProgress || sceneObject.ConstructionInfo.IsInProgress || sceneObject.ConstructionInfo.LeftTime.HasValue)
            {
                RefreshSimple(sceneObject, user);
                RefreshAnimation(_sceneObjectRef.Get(user));
            }
            else
                RefreshObject(user, sceneObject);
        }

        /// <summary>
        /// State must come first because RefreshFull switches on it. Ticks stay enabled only while
        /// the object is in progress.
        /// </summary>
        private void RefreshObject(UserReadContext user, SceneObject sceneObject)
        {
            RefreshState(user, sceneObject);
            RefreshFull(user, sceneObject);
            if (sceneObject.InProgress)
                Subscriber.EnableOnNormalized();
            else
                Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Idle only hides the progress bar and leaves cancel and boost visibility as they were.
        /// The in-progress states show the bar only for timed construction, or for a repair in the
        /// non-boostable state.
        /// </summary>
        private void RefreshFull(UserReadContext user, SceneObject sceneObject)
        {
            _isBroken = sceneObject.BuildingInfo != null && sceneObject.BuildingInfo.Broken;
            _isBuilding = sceneObject.Type.IsBuilding;

            switch (_state)
            {
                case State.Idle:
                    ProgressVisibility.Set(false);
                    break;
                case State.InProgressCancelable:
                    ProgressVisibility.Set(_notImmidiateConstruction);
                    BoostVisability.Set(true);
                    CancelVisibility.Set(true);
                    break;
                case State.InProgressNonCancelable:
                    ProgressVisibility.Set(_notImmidiateConstruction);
                    BoostVisability.Set(true);
                    CancelVisibility.Set(false);
                    break;
                case State.InProgressNonCancelableNonBoostable:
                    ProgressVisibility.Set(_notImmidiateConstruction || _isBroken);
                    BoostVisability.Set(false);
                    CancelVisibility.Set(false);
                    break;
                default:
                    break;
            }

            // The button is hidden while the bar is shown or construction runs. For robot-kind
            // defensive objects it appears only for TypeId 800 or when the object is not yet
            // built.
            ActionButtonVisibility.Set(!ProgressVisibility.Value
                                       && !sceneObject.ConstructionInfo.IsInProgress
                                       && (sceneObject.Type.BuildingInfo.DefensiveKind != DefensiveKind.Robot
                                           || sceneObject.Type.BuildingInfo.DefensiveKind == null
                                           || sceneObject.TypeId == 800
                                           || !sceneObject.IsBuilt));

            bool enoughMoney = user.Construction.CheckLocalStorage(sceneObject);
            // Labels are tested in order: repair, upgrade, research, replace, then build or hire.
            // Example: Level 1 with enough money fails the upgrade test, because that test needs
            // Level greater than 1 when money suffices, and falls through to the later labels.
            if (_state == State.Idle)
            {
                if (_isBroken)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-repair");
                }
                else if ((sceneObject.Level != 0 && !enoughMoney) || (sceneObject.Level > 1 && enoughMoney))
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-upgrade");
                }
                else if (sceneObject.Type.IsTechnology)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-upgradeControl-research");
                }
                else if (!_currentRobotRef.IsNull)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-replace");
                }
                else if (sceneObject.TypeId == 800)
                {
                    ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
                }
                else
                {
                    var kind = sceneObject.Type.BuildingInfo.DefensiveKind;
                    switch (kind)
                    {
                        case DefensiveKind.Robot:
                            ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-hire");
                            break;
                        default:
                            ActionButtonText.SetLocalizedValue("forms-buildingInfo-construction-build");
                            break;
                    }
                }
            }
            else
            {
                // Non-idle states show the remaining time and the boost price instead of an action
                // label.
                RefreshSimple(sceneObject, user);
            }



            // With no finish time left, the construction is over or never timed, so the wizard's
            // boost step is completed.
            if (!_sceneObjectRef.Get(user).ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                CompleteBoostStep();
            }
        }

        private void RefreshSimple(SceneObject sceneObject, UserReadContext user)
        {
            if (_state != State.Idle)
            {
                if (sceneObject.ConstructionInfo.IsStartingProgress)
                    DurationText.SetLocalizedValue("forms-buildingInfo-upgradeControl-buildingWasStarted");

                var leftTime = sceneObject.ConstructionInfo.LeftTime;
                // Math.Abs means a negative time is also shown: -5 s shows, while 0.6 s hides the
                // text and skips the boost values.
                var needToShow = leftTime.HasValue && Math.Abs(leftTime.Value.TotalSeconds) > 1;
                DurationTextVisibility.Set(needToShow);
                if (!needToShow)
                {
                    return;
                }

                DurationText.Set(DateFormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.Full));

                // The non-boostable state has no price to show, so the boost fields are left as
                // they were.
                if (_state == State.InProgressNonCancelableNonBoostable)
                {
                    return;
                }

                // A null price returns early and also leaves the previous boost fields untouched.
                _boostCost = user.Shop.GetInstantObjectBoostPrice(sceneObject);
                if (_boostCost == null)
                {
                    return;
                }

                // The gold is truncated before the test, so a gold price of 0.4 counts as a free
                // boost.
                FreeBoost.Set((int)_boostCost.GoldMoney == 0);
                BoostCost.Set(_boostCost.GoldMoney.ToString("F0"));
                BoostText.Set(FreeBoost
                    ? Localizer.Instance.Localize("forms-techInfo-freeBoost")
                    : Localizer.Instance.Localize("forms-techInfo-boost"));
                // ForceBoost makes OnBoostClick go straight to the purchase confirmation instead
                // of the BoostForm, because there are no time-boost items to choose from.
                ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && !FreeBoost.Value);
                IsEnoughRes.Set(true);
            }
        }

        /// <summary>
        /// Maps construction data to one State. Repair, or a building whose configuration forbids
        /// boosting, gives the non-boostable state. Otherwise the state is cancelable only if the
        /// shop still reports cancel time left.
        /// </summary>
        private void RefreshState(UserReadContext user, SceneObject sceneObject)
        {
            // Counts as in progress only when construction is starting or running and the object
            // is defensive or its next level takes time. An instant level on a non-defensive
            // object stays Idle.
            var inProgress = sceneObject.ConstructionInfo != null && 
                            (sceneObject.ConstructionInfo.IsStartingProgress 
                            || sceneObject.ConstructionInfo.IsInProgress)
                            && (sceneObject.Type.BuildingInfo.IsDefensive || !IsObjectConstructionInstant(sceneObject));

            // True for a broken building under repair; below it disables both cancel and
            // configured boosting.
            var inProgressAlowingBoost = inProgress && sceneObject.IsBuilding && sceneObject.BuildingInfo.Broken;

            var cancelIsAllowed = !sceneObject.Type.IsBuilding || !sceneObject.Type.BuildingInfo.CancelIsNotAllowed;
            var inProgressAlowingCancel = false;
            if (!inProgressAlowingBoost && cancelIsAllowed)
            {
                // Cancel is allowed only while the shop returns a remaining cancel window; null
                // means the window has closed.
                var leftTimeToCancel = user.Shop.GetCancelTimeLeftSeconds(sceneObject);
                inProgressAlowingCancel = inProgress && leftTimeToCancel.HasValue;
            }

            var inProgressAlowingBoostByConfigurations = !sceneObject.Type.IsBuilding ||
                                      (sceneObject.Type.IsBuilding && !sceneObject.Type.BuildingInfo.BoostIsNotAllowed);

            inProgressAlowingBoostByConfigurations = inProgressAlowingBoostByConfigurations && !inProgressAlowingBoost;


            var newState = State.Idle;
            if (inProgress)
            {
                if (!inProgressAlowingBoostByConfigurations)
                {
                    newState = State.InProgressNonCancelableNonBoostable;
                }
                else
                {
                    newState = inProgressAlowingCancel
                        ? State.InProgressCancelable
                        : State.InProgressNonCancelable;
                }
            }
            if (_state != newState)
            {
                Log.Info("New State = " + newState);
            }
            _state = newState;
        }

        /// <summary>
        /// The user context is read only to check that the object exists and is not already in
        /// progress. It is disposed before the commands run. A failed availability check has
        /// already shown its own message or popup.
        /// </summary>
        public void OnActionClick()
        {
            if (_sceneObjectRef.IsNull)
                return;
            using (var user = AppModel.ReadUser())
            {
                var so = _sceneObjectRef.Get(user);
                if(so==null || so.ConstructionInfo.IsInProgress)
                    return;
            }

            var ok = CheckConstructionAvailability(_sceneObjectRef, _slotId, _currentRobotRef);
            if(!ok)
                return;

            if (_isBroken)
            {
                new RepairBuildingCmd(_sceneObjectRef).Execute();
            }
            else if (_isBuilding)
            {
                if (_isConstructGoing)
                {
                    // Construct mode needs both a type and a slot to buy.
                    if (_typeToBuild == null || !_slotId.HasValue)
                        throw new InvalidOperationException("Cannot construct building: missing arguments");
                    CallBuyCmd();
                }
                else
                {
                    var soRef = _sceneObjectRef;
                    int? robotKindId = null;
                    // When replacing, the command targets the existing robot and passes the id of
                    // the chosen type as its new kind.
                    if (!_currentRobotRef.IsNull)
                    {
                        soRef = _currentRobotRef;
                        robotKindId = _typeToBuild.Id;
                    }

                    if (!robotKindId.HasValue)
                    {
                        // When the upgrade starts, the wizard refreshes and moves to its boost
                        // step. On success, the construction worker offer may appear.
                        new UpgradeBuildingCmd(soRef)
                            .IfStarting(cmd =>
                            {
                                RefreshWizard();

                                SetBoostStep();
                            })
                            .IfOk(cmd =>
                            {
                                CallConstructionWorkerPopup();
                            })
                            .Execute();
                    }
                    else
                    {
                        new UpgradeRobotCmd(soRef, robotKindId.Value)
                            .IfOk(cmd =>
                            {
                                // Opens the building info form for the replaced robot and removes
                                // the form before it.
                                AppViewModel.Forms.Open(FormType.BuildingInfoForm,
                                    new BuildingInfoContext.State(soRef));
                                AppViewModel.Forms.RemovePrevious();
                            })
                            .Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Only a building with TypeId 110 that is now at level 2 qualifies. Then fewer than four
        /// construction workers and a first-deposit quest state are also required.
        /// </summary>
        private void CallConstructionWorkerPopup()
        {
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = _sceneObjectRef.Get(user);
                var shouldOfferAggressivePack = sceneObject.IsBuilding 
                                                && sceneObject.TypeId == 110 
                                                && sceneObject.Level == 2;
                if (!shouldOfferAggressivePack)
                    return;

                var aggressivePackState = user.Quests.GetFirstDepositState();
                var conditions = user.RawGameData.ConstructionData.ConstructionWorkersCount < 4 && aggressivePackState != null;
                if (conditions)
                {
                    var quest = user.Quests[aggressivePackState.QuestId];
                    var questBonus = user.Quests.GetBonuses(quest, aggressivePackState);
                    // The popup opens only when the quest bonus grants workers and has a deadline
                    // to show.
                    if (questBonus != null && aggressivePackState.TimeDeadline != null && questBonus.ConstructionWorkers > 0)
                    {
                        AppViewModel.Alerts.Open(PopupType.ConstructionWorkerPopup,
                            new ConstructionWorkerPopupContext.State
                            {
                                TimeDeadLine =  aggressivePackState.TimeDeadline.Value,
                                AggressivePackState = new UserRef<QuestState>(user, aggressivePackState)
                            });
                    }
                }
                
            }
        }

        /// <summary>
        /// When the buy starts, the control switches to upgrade mode for the object taken from the
        /// request, so later refreshes track the real building. On success, the slot is cleared so
        /// that it is not reused.
        /// </summary>
        private void CallBuyCmd()
        {
            if (!_slotId.HasValue)
                return;
            new BuyBuildingCmd(_typeToBuild, _slotId.Value)
                .IfStarting(c =>
                {
                    var buyCmd = (BuyBuildingCmd) c;
                    using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                    {
                        var so = buyCmd.Request.Value.SceneObject;
                        SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, so));
                        if (OnSceneObjectConstructionStarted != null)
                            OnSceneObjectConstructionStarted(user, so);
                    }
                    RefreshWizard();

                    SetBoostStep();
                })
                .IfOk(cmd =>
                {
                    _slotId = null;
                })
                .Execute();
        }

        /// <summary>
        /// Does nothing unless the intro wizard is active.
        /// </summary>
        private static void RefreshWizard()
        {
            var wm = AppViewModel.MainScene.Context.Wizard;
            if (wm.Utils != null && wm.Utils.IntroWizardActive)
            {
                wm.ActiveWizard.RefreshWizard();
            }
        }

        /// <summary>
        /// Acts only during the building wizard. Defensive objects skip the boost step: the wizard
        /// popup closes and the wizard goes to sector navigation quests. Other objects go to the
        /// boost step.
        /// </summary>
        private void SetBoostStep()
        {
            var wm = AppViewModel.MainScene.Context.Wizard;
            if (!wm.Utils.BuildingWizardActive)
                return;
            if (_isDefensive)
            {
                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
                wm.ActiveWizard.SetWizardStep(WizardStep.SectorNavigationQuests);
            }
            else
            {
                wm.ActiveWizard.SetWizardStep(WizardStep.BuildingInfoBoost);
            }
        }

        /// <summary>
        /// Advances the wizard only if it is on the boost step. RefreshFull calls it when
        /// construction time is over, and a free boost calls it when it starts.
        /// </summary>
        private static void CompleteBoostStep()
        {
            var wm = AppViewModel.MainScene.Context.Wizard;
            if(wm.Utils.BuildingWizardActive && wm.ActiveWizard.Step==WizardStep.BuildingInfoBoost)
            {
                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
                wm.ActiveWizard.Step = WizardStep.SectorNavigationQuests;
                wm.ActiveWizard.RefreshWizard();
            }
        }

        /// <summary>
        /// Ignored in construct mode, for non-building objects, and while a free boost is running.
        /// </summary>
        public void OnCancelClick()
        {
            if (_isConstructGoing || !_isBuilding || _isBoostProcessInProgress)
                return;
            new CancelBuyCmd(_sceneObjectRef)
                .IfStarting(cmd =>
                {
                    using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                    {
                        SceneObject so = _sceneObjectRef.Get(user);
                        // A cancelled first construction (level 0) returns the control to
                        // construct mode for the same type and slot. With a robot reference still
                        // present, _isConstructGoing stays false.
                        if (so.ConstructionInfo.Level == 0)
                        {
                            SetSceneObjectForContruct(so.Type, so.GraphicsInfo.SlotId, _currentRobotRef);
                        }
                    }
                })
                .IfOk(cmd =>
                {
                    AppViewModel.Forms.Close();
                })
                .Execute();
        }

        /// <summary>
        /// Takes one of three paths. A free boost is bought directly. A forced boost needs a mini
        /// bank check, then a confirmation. Any other case opens the BoostForm to choose a boost.
        /// </summary>
        public void OnBoostClick()
        {
            if (!_isBuilding || _isBoostProcessInProgress)
                return;
            if (FreeBoost)
            {
                new BuyBoostCmd(BoostTypeId.InstantBuilding, _sceneObjectRef, null)
                    .IfCancelledOrError(cmd=>MarkAsDirty())
                    .IfStarting(cmd =>
                    {
                        _isBoostProcessInProgress = true;
                        RefreshWizard();
                        CompleteBoostStep();
                    })
                    .IfFinished(cmd =>
                    {
                        _isBoostProcessInProgress = false;
                    })
                    .Execute();
            }
            else if (ForceBoost.Value)
            {
                // If the check fails, nothing more happens here.
                var canBuy = MiniBankHelper.CheckAndOpen(_boostCost);
                if (!canBuy)
                    return;

                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
                {
                    Resources = _boostCost,
                    OnOkClick = () => new BuyBoostCmd(BoostTypeId.InstantBuilding, _sceneObjectRef, null).Execute()
                });
            }
            else
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_sceneObjectRef));
            }
        }

        /// <summary>
        /// A negative NextLevel is never instant. A missing level info is not instant either; only
        /// an explicit zero construction time is.
        /// </summary>
        private static bool IsObjectConstructionInstant(SceneObject so)
        {
            if (so.NextLevel < 0)
                return false;
            var next = so.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(so.NextLevel);
            return next != null && next.ConstructionSeconds==0;
        }

        /// <summary>
        /// Progress bar visibility is set on every call. Progress and time values are pushed only
        /// when InProgress changes from the last recorded value.
        /// </summary>
        private void RefreshAnimation(SceneObject sceneObject)
        {
            ProgressVisibility.Set(sceneObject.InProgress && (_notImmidiateConstruction || _isBroken));

            if (_wereInProgress == sceneObject.InProgress)
            {
                return;
            }

            if (sceneObject.ConstructionInfo.Progress.HasValue)
            {
                // Progress is on a 0 to 100 scale: 45 becomes 0.45.
                WorkProgress.Set(sceneObject.ConstructionInfo.Progress.Value/100f);
            }

            if (sceneObject.ConstructionInfo.LeftTime.HasValue)
            {
                ConstructionLeftSeconds.Set((float) sceneObject.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }

            _wereInProgress = sceneObject.InProgress;
        }

        /// <summary>
        /// Values are copied while the user context is open, and the popups open after it is
        /// disposed. The method returns true only when the action may go on. Every blocking case
        /// shows its own message, popup or mini bank first.
        /// </summary>
        private static bool CheckConstructionAvailability(UserRef<SceneObject> soRef, int? slotId, UserRef<SceneObject> upgradingRobot)
        {
            BuyableStatus status;
            Resources missing;
            int constructionCount;
            bool isTechnology;
            int level;
            Resources upgradeDiff = null;
            bool isSlotOccupied;
            using (var user = AppModel.ReadUser())
            {
                var soMigr = soRef.Get(user);
                isSlotOccupied = slotId.HasValue && user.Sector.GetBuildingOnSlot(slotId.Value) != null;
                // Replacing a robot on an occupied slot: the new type's price minus the robot's
                // price, minus the user's resources, is the amount still missing.
                if (!upgradingRobot.IsNull && isSlotOccupied)
                {
                    var upgradeObj = upgradingRobot.Get(user);
                    var soPrice = user.Shop.GetPrice(soMigr.Type, 1);
                    var robotPrice = user.Shop.GetPrice(upgradeObj.Type, 1);
                    upgradeDiff = Resources.Substract(soPrice, robotPrice);
                    upgradeDiff = Resources.Substract(upgradeDiff, user.Resources.Raw);
                }
                
                constructionCount = soMigr.Buyable.MissingConstructionBlocks;
                status = soMigr.Buyable.Status;
                isTechnology = soMigr.IsTechnology;
                missing = soMigr.Buyable.MissingResources;
                level = soMigr.Level;
            }

            // For a replacement only gold is checked, and the status checks below are skipped.
            // Example: price 500, robot 200, user gold 250 leaves 50, so the mini bank opens for
            // 50 gold and the method returns false.
            if (upgradeDiff != null)
            {
                var oneTimeTakePack = upgradeDiff.GoldMoney;
                if (oneTimeTakePack > 0)
                {
                    MiniBankHelper.Open(Resources.FromGoldMoney(oneTimeTakePack), 0);
                    return false;
                }
                return true;
            }

            switch (status)
            {
                case BuyableStatus.RequiredObjectsMissing:
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("controls-upgradeObjectControll-warning-MissingRequiredObject"));
                    break;
                case BuyableStatus.ObjectsOfSameGroupInProgress:
                    AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
                        new ConstructionAvailabilityContext.State
                        {
                            CurrentSceneObjectRef = soRef,
                        });
                    break;
                case BuyableStatus.LowUserLevel:
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"));
                    break;
                case BuyableStatus.ObjectsLimitReached:
                    AppViewModel.Dialogs.OpenMessageBox(isTechnology
                        ? Localizer.Instance.Localize("controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched")
                        : Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ObjectsLimitReached"));
                    break;
                case BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel:
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"));
                    break;
                case BuyableStatus.NotEnoughResources:
                    // A null missing set opens the mini bank with zero resources, still passing
                    // the missing construction block count.
                    var resources = missing??Resources.Zero;
                    MiniBankHelper.Open(resources, constructionCount);
                    break;
                default:
                    // Existing objects (level above 0) pass. New construction needs a chosen slot,
                    // and that slot must be free unless a robot there is being replaced.
                    if (level != 0)
                        return true;
                    if (!slotId.HasValue)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotWasnNotChosen"));
                    }
                    else if(isSlotOccupied && upgradingRobot.IsNull)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-SlotIsNotFree"));
                    }
                    else
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Idle means no construction is shown. The other three states differ only in whether
        /// cancel and boost are offered.
        /// </summary>
        private enum State
        {
            Idle,
            InProgressCancelable,
            InProgressNonCancelable,
            InProgressNonCancelableNonBoostable
        }
    }
}
