/*
 * Lets the player choose troops from a target's sector (and optionally the bunker) for one order,
 * and sends them with a unit-send or tower-slot return command. Refresh rebuilds the troop
 * dictionaries and TroopsList from the State filter, then restores a saved selection or
 * auto-selects. RefreshParameters then recomputes the selected payload, consumption and battle
 * parameters; it runs again after every selection change through the list callback and the kind-id
 * filter callbacks. The State object is shared across openings: it carries the filter, order, last
 * selection and a DynamicMineInfo. For dynamic-mine occupation the form runs twice: the first step
 * saves troops into MineInfo and reopens the form in SecondState, and the second step adds those
 * saved troops to its own send. Two flags, _isSendingInProgress and _unitSuccessfullySent, stop
 * repeated sends and freeze the selection while a command runs or after it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Popups.BuyAndUseItemPopup;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using FormType = Assets.ViewModel.Base.FormType;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// The State instance is handed to Forms.Open, so the same object, including saved selections,
    /// is seen again when the form reopens itself for the second mine step or on back navigation.
    /// </summary>
    public class TroopsSendingContext : FormContext<TroopsSendingContext.State>
    {
        /// <summary>
        /// Per-opening input, partly written back by the form: GetSelectedTroops stores the current
        /// selection here, and the send handlers clear it.
        /// </summary>
        public class State
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            /// <summary>
            /// The order selects the title, effect type, kind-id lists, auto-selection kind and
            /// whether occupation's two-step mine flow is allowed.
            /// </summary>
            public TroopsOrderId OrderId;
            /// <summary>
            /// Refresh reads this together with SelectedBunkerTroops: when both are null the form
            /// auto-selects, otherwise it reapplies them to TroopsList.
            /// </summary>
            public TroopsPayload SelectedSectorTroopsPayload;
            /// <summary>
            /// The default instance has Id 0, IsDynamicMine false, a default LocationRef and
            /// FormState Usual, so a plain send never enters the mine steps.
            /// </summary>
            public DynamicMineInfo MineInfo = new DynamicMineInfo();
            public Troops SelectedBunkerTroops;
            /// <summary>
            /// Only forwarded to TroopsSendingHelper.OnUnitSuccesfullySend after a successful send.
            /// </summary>
            public bool FromGlobalMap = false;
        }

        /// <summary>
        /// Identifies the target mine by note or location reference, holds the two-step state, and
        /// keeps the troops picked in the first step.
        /// </summary>
        public class DynamicMineInfo
        {
            public UserRef<Location> LocationRef;
            public LocationNote DynamicLocationNote;
            public FormStates FormState;
            /// <summary>
            /// Filled by SaveTroops when the first step ends; the second step adds these troops to
            /// its send, and OnBackClick copies them back into State.
            /// </summary>
            public TroopsPayload SelectedSectorTroopsPayload;
            public Troops SelectedBunkerTroops;
            public long Id { get; private set; }
            public bool IsDynamicMine { get; private set; }

            /// <summary>
            /// FormState is set explicitly; Id and IsDynamicMine keep their defaults of 0 and
            /// false.
            /// </summary>
            public DynamicMineInfo()
            {
                FormState = FormStates.Usual;
            }

            /// <summary>
            /// Occupation orders start at FirstState and every other order at Usual, through
            /// GetState.
            /// </summary>
            public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote, TroopsOrderId orderId)
                : this(locationRef, locationNote, GetState(orderId))
            {
            }

            /// <summary>
            /// Id and IsDynamicMine come from the note when one is given, otherwise from resolving
            /// the location reference; with neither, the state is forced to Usual whatever the
            /// caller passed.
            /// </summary>
            public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote,
                                   FormStates state = FormStates.FirstState)
            {
                if (locationNote != null)
                {
                    Id = locationNote.Id;
                    IsDynamicMine = locationNote.IsDynamicMine;
                }
                else if (!locationRef.IsNull)
                {
                    // A read context is opened only to resolve the reference and is disposed
                    // straight after.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        var refLocation = locationRef.Get(user);
                        Id = refLocation.Id;
                        IsDynamicMine = refLocation.IsDinamicMine;
                    }
                }
                else
                {
                    Id = 0;
                    IsDynamicMine = false;
                    state = FormStates.Usual;
                }
                LocationRef = locationRef;
                DynamicLocationNote = locationNote;
                FormState = state;
            }

            /// <summary>
            /// Called at the end of the first mine step so the selection survives the reopened
            /// form.
            /// </summary>
            public void SaveTroops(TroopsPayload payload, Troops troops)
            {
                SelectedSectorTroopsPayload = payload;
                SelectedBunkerTroops = troops;
            }

            private static FormStates GetState(TroopsOrderId orderId)
            {
                return orderId == TroopsOrderId.Occupation ? FormStates.FirstState : FormStates.Usual;
            }
        }

        /// <summary>
        /// Usual is a single-step send. FirstState and SecondState are the two occupation steps;
        /// GetTroopsKindIds offers Defensive and Recon in SecondState.
        /// </summary>
        public enum FormStates
        {
            Usual,
            FirstState,
            SecondState
        }

        /// <summary>
        /// Stored as an int in EffectState; OnBonusClick maps it back to an effect type.
        /// </summary>
        public enum EffectItemStates
        {
            None = 0,
            AttackEffect = 1,
            DeffenceEffect = 2,
        }
        
        /// <summary>
        /// One item per troop type; the items' selected amounts are read back by GetSelectedTroops
        /// and the helper selection methods.
        /// </summary>
        public readonly Collection<TroopItemContext> TroopsList = new Collection<TroopItemContext>();
        public readonly TroopsInfoHeaderContext Header = new TroopsInfoHeaderContext();
        public readonly TroopsContext TroopsInfo = new TroopsContext();
        public readonly TroopsBattlePrametersContext BattlesParameters = new TroopsBattlePrametersContext();
        public readonly TroopsSendingFiltersContext KindIdFilters = new TroopsSendingFiltersContext();
        public readonly BoolProperty BunkerTroopsVisibility = new BoolProperty();
        public readonly BoolProperty SectorTroopsHeaderVisibility = new BoolProperty();
        public readonly BoolProperty    ConsiderBunkerTroopsOn      = new BoolProperty();
        public readonly BoolProperty LockSendButton = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly BoolProperty TroopsAutoSelection = new BoolProperty();
        public readonly BoolProperty IsDynamicMine = new BoolProperty();
        public readonly IntProperty TroopsOrderIdIndex = new IntProperty();
        public readonly StringProperty DynamicMineInfoText = new StringProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly TroopsSendingProgressContext Progress = new TroopsSendingProgressContext();
        public readonly IntProperty HarvestersCount = new IntProperty();
        public readonly IntProperty FormState = new IntProperty();
        public readonly IntProperty EffectState = new IntProperty();
        public readonly BoolProperty HasActiveEffect = new BoolProperty();
        public readonly IntProperty BonusPower = new IntProperty();
        public readonly StringProperty BonusTime = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        /// <summary>
        /// Troops handed to KindIdFilters: either _sectorTroops or _allTroops, depending on
        /// ConsiderBunkerTroopsOn (see SetCurrTroops).
        /// </summary>
        private Dictionary<int, long> _troops = new Dictionary<int, long>();
        /// <summary>
        /// This is the same instance as _sectorTroops when bunker troops are not shown, and
        /// otherwise a merged copy built by AddTwoDictionaries.
        /// </summary>
        private Dictionary<int, long> _allTroops = new Dictionary<int, long>();
        private Dictionary<int, long> _sectorTroops = new Dictionary<int, long>();
        private Dictionary<int, long> _bunkerTroops = new Dictionary<int, long>();
        /// <summary>
        /// Built in RefreshParameters from every selected item; it stays null until the first
        /// refresh, and OnClickSendTroops reads it.
        /// </summary>
        private TroopsPayload _allSelectedTroopsPayload;
        /// <summary>
        /// Resolved once in Initialize and only passed on after a successful send.
        /// </summary>
        private UserRef<SceneObject> _commandCenterRef;
        private bool _directionForward;
        /// <summary>
        /// True from the start of SendTroops until OnFinishedSendTroopsActions; while it is set,
        /// Refresh stops early and further send clicks only block the UI.
        /// </summary>
        private bool _isSendingInProgress;
        /// <summary>
        /// Set on success and cleared only in OnEnabled; it makes sends, selection changes and
        /// refreshes no-ops so the sent selection stays on screen.
        /// </summary>
        private bool _unitSuccessfullySent;
        /// <summary>
        /// True for bunker functionality. Consumption checks are then skipped, kind filters select
        /// every troop of a kind, and the bunker selection is not saved in State.
        /// </summary>
        private bool _ignoreConsumptionLimit;
        private bool _bunkerTroopsVisiblity;
        /// <summary>
        /// Absolute money consumption of the current selection, rounded to two decimals;
        /// RefreshParameters recalculates it.
        /// </summary>
        private double _selectedTroopsConsumption;
        private double _consumptionLimit;
        private EffectItem _effectItem;
        /// <summary>
        /// MineInfo.FormState after normalization in Refresh; most decisions use this value rather
        /// than the raw state.
        /// </summary>
        private FormStates _formState;

        /// <summary>
        /// Throws when opened without a State. The filter callbacks are wired here, so kind-id
        /// buttons work only after initialization.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            if(CurrentState == null)
            {
                throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
            }

            SetCommandCenterRef(user);
            KindIdFilters.OnSelectTroops = SelectKindIdTroops;
            KindIdFilters.OnUnselectTroops = UnSelectTroops;
        }

        /// <summary>
        /// The subscribed events are units added, removed and changed, troop changes and effect
        /// changes.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            // Bunker troops are counted by default, except when the form itself serves the bunker
            // function.
            ConsiderBunkerTroopsOn.Set(!TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, CurrentState.Filter.CategoryFilter));
        }
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Per-tick countdown for the active bonus effect; it switches itself off once no effect is
        /// active, and SetBonusInfo switches it back on.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_effectItem == null || _effectItem.ActiveState == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            // Shows the time left as Until minus current server time, in the three-value date
            // format.
            BonusTime.Set(FormatHelper.GetDateTimeString(_effectItem.ActiveState.Until - AppModel.ServerTime.UtcNow,
                          DateFormatModes.ThreeValues, false, false, false, false));
        }

        /// <summary>
        /// Clears the list and success flag so a reused context can build a new selection and send
        /// again.
        /// </summary>
        protected override void OnEnabled()
        {
            TroopsList.Set(null);
            _unitSuccessfullySent = false;
            LockSendButton.Set(false);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null)
            {
                throw new InvalidOperationException("Cannot initialize TroopsSending, wrong state.");
            }

            // A non-Usual mine state is kept only for Occupation; any other order is normalized to
            // Usual. For example, SecondState with an Attack order becomes Usual.
            _formState = CurrentState.MineInfo.FormState == FormStates.Usual
                            || CurrentState.OrderId == TroopsOrderId.Occupation
                            ? CurrentState.MineInfo.FormState
                            : FormStates.Usual;
            // Usual keeps the empty help text; only the two mine steps have one.
            var helpText = string.Empty;
            switch (_formState)
            {
                case FormStates.FirstState:
                    helpText = "controls-wizardPopup-troopsSending-dynamicMine-attack";
                    break;
                case FormStates.SecondState:
                    helpText = "controls-wizardPopup-troopsSending-dynamicMine-deffence";
                    break;
            }
            HelpText.Set(helpText);
            // FormState takes the normalised state, so later steps (kind-id arrays, auto-selection,
            // button text) see Usual for non-Occupation orders.
            FormState.Set((int)_formState);
            // Free harvester slots equal the experience bonus plus the occupied-mines limit, minus
            // the occupation targets already on this mine. For example, 1 + 3 - 5 = -1, which is
            // shown as 0, and a second-step send is then refused.
            var value = user.Experience.GetAdditionalOccupiedLocationsBonus()
                        + AppModel.Settings.Features.DynamicMines.GetOccupiedMinesLimit()
                        - user.Units.GetOccupationMineTargetsCount(CurrentState.MineInfo.Id, true);
            HarvestersCount.Set(value >= 0 ? value : 0);
            // Help text, FormState and HarvestersCount are still updated above, but the troop
            // lists stay untouched while a send runs or after it has succeeded.
            if (_unitSuccessfullySent || _isSendingInProgress)
            {
                return;
            }
            // Later steps read TargetId.Value, so a missing target aborts the refresh after
            // logging.
            if (CurrentState.FilterSettings.TargetId == null)
            {
                Log.Error("TroopsSendingContext: Required data missing - CurrentState.FilterSettings.TargetId!");
                return;
            }

            // The progress panel appears only for a Return order from a dynamic mine the current
            // user owns, and only when the feature is enabled.
            ShowProgress.Set(AppModel.Settings.Features.DynamicMines.Enabled &&
                             !CurrentState.MineInfo.LocationRef.IsNull &&
                             CurrentState.FilterSettings.OwnerId == AppModel.UserId &&
                             CurrentState.OrderId == TroopsOrderId.Return);

            SetBonusInfo(user);
            // Non-forward directions send with the Return order in GetSelectedTroops and do not
            // auto-select.
            _directionForward = TroopsSendingHelper.GetDirectionType(CurrentState.Filter.CategoryFilter) == TroopsSendingHelper.TroopsDirectionType.Forvard;
            _ignoreConsumptionLimit =
                TroopsSendingHelper.IsBunkerFunctionality(CurrentState.OrderId, CurrentState.Filter.CategoryFilter);
            // When bunker troops are not shown, _bunkerTroops becomes null and _allTroops equals
            // _sectorTroops.
            _bunkerTroopsVisiblity = TroopsSendingHelper.AreBunkerTroopsNecessaryToShow(CurrentState.Filter.CategoryFilter, CurrentState.OrderId);
            _selectedTroopsConsumption = 0;
            // The last argument tells battle parameters whether either mine step is active.
            BattlesParameters.Set(CurrentState.OrderId, CurrentState.FilterSettings.MapObjTypeId,
                                  CurrentState.FilterSettings.TargetId.Value, _ignoreConsumptionLimit, _formState != FormStates.Usual);
            BunkerTroopsVisibility.Set(_bunkerTroopsVisiblity);
            TroopsOrderIdIndex.Set((int)(CurrentState.OrderId));
            TitleText.SetLocalizedValue(TroopsLocalizationHelper.GetOrderIdTitle(CurrentState.OrderId));
            ButtonText.SetLocalizedValue(TroopsSendingHelper.GetSendButtonText(_directionForward, _formState));
            SectorTroopsHeaderVisibility.Set(_bunkerTroopsVisiblity);
            IsDynamicMine.Set(CurrentState.MineInfo.IsDynamicMine);
            DynamicMineInfoText.Set(GetDynamicMineInfoText(CurrentState.MineInfo.IsDynamicMine, CurrentState.MineInfo.FormState, CurrentState.OrderId));
            // For ally-unit filters the header is keyed by the owner id instead of the target id.
            Header.Set(user, new TroopsInfoHeaderContext.Params
                {
                    TroopsData = new TroopsFilterHelper.FilterSettings
                        {
                            TargetId = CurrentState.Filter.CategoryFilter == TroopsFilterCategories.AllyUnit
                                            ? CurrentState.FilterSettings.OwnerId
                                            : CurrentState.FilterSettings.TargetId,
                            OwnerId = CurrentState.FilterSettings.OwnerId,
                            MapObjTypeId = CurrentState.FilterSettings.MapObjTypeId,
                            UnitId = CurrentState.FilterSettings.UnitId
                        },
                    OrderId = CurrentState.OrderId,
                    LoadLocations = LoadLocations
                });
            // Must run before KindIdFilters.Set, because it assigns _troops and rebuilds
            // TroopsList.
            SetTroopsInfo(user);
            KindIdFilters.Set(CurrentState.OrderId, _troops, _formState, CurrentState.MineInfo.IsDynamicMine);

            // With the consumption limit in force and nothing saved, the form starts from
            // auto-selection or a cleared list. Otherwise, which includes every bunker-mode
            // refresh, the saved selection is reapplied.
            if (!_ignoreConsumptionLimit && CurrentState.SelectedSectorTroopsPayload == null
                && CurrentState.SelectedBunkerTroops == null)
            {
                SetCustomKindIdTroopsSelection(user);
            }
            else
            {
                SetPreviouslySavedTroopsSelection();
            }
            // Recomputes payload, consumption and filter states for whichever selection was just
            // applied.
            RefreshParameters(user);
        }

        /// <summary>
        /// Only a Usual-state attack on a dynamic mine gets an explanatory line; every other case
        /// gets an empty string.
        /// </summary>
        private static string GetDynamicMineInfoText(bool isDynamicMine, FormStates formStates, TroopsOrderId orderId)
        {
            if (isDynamicMine && formStates == FormStates.Usual && orderId == TroopsOrderId.Attack)
            {
                return Localizer.Instance.Localize("forms-troopsSending-dynamicMine-sendingAttack");
            }
            return string.Empty;
        }

        /// <summary>
        /// The mine step decides first (attack in FirstState, defence in SecondState); otherwise
        /// the order decides, and orders outside the listed ones give None.
        /// </summary>
        private EffectItemStates GetItemEffect()
        {
            switch (_formState)
            {
                case FormStates.FirstState:
                    return EffectItemStates.AttackEffect;
                case FormStates.SecondState:
                    return EffectItemStates.DeffenceEffect;
            }

            switch (CurrentState.OrderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    return EffectItemStates.AttackEffect;
                case TroopsOrderId.Reinforcement:
                    return EffectItemStates.DeffenceEffect;
                default:
                    return EffectItemStates.None;
            }
        }

        /// <summary>
        /// With the feature off, EffectState is None and no effect is looked up.
        /// </summary>
        private void SetBonusInfo(UserReadContext user)
        {
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
            {
                EffectState.Set((int)(EffectItemStates.None));
                return;
            }
            var itemEffect = GetItemEffect();
            // Both None and DeffenceEffect map to the defence bonus type, but EffectState still
            // records None in that case.
            var effectTypeId = itemEffect == EffectItemStates.AttackEffect
                                   ? EffectTypeId.AttackPrimarybonusForAttack
                                   : EffectTypeId.AttackPrimarybonusForDefence;
            _effectItem = user.Effect.GetActiveEffect(effectTypeId, AppModel.UserId);
            EffectState.Set((int)(itemEffect));
            bool hasActiveEffect = _effectItem != null && _effectItem.ActiveState != null;
            if (hasActiveEffect)
            {
                // Starts the per-tick countdown in RefreshOnNormalized only when an effect is
                // actually running.
                Subscriber.EnableOnNormalized();
            }
            HasActiveEffect.Set(hasActiveEffect);
            // A missing power value shows as 0.
            BonusPower.Set(hasActiveEffect ? (int)(_effectItem.ActiveState.Power ?? 0) : 0);
        }

        /// <summary>
        /// Kind ids passed to the list builder. FirstState gets a one-element array holding the
        /// enum's default value; SecondState, and reinforcement of a dynamic mine, get Defensive
        /// plus Recon; all others get All.
        /// </summary>
        private TroopsKindId[] GetTroopsKindIds()
        {
            switch (_formState)
            {
                case FormStates.FirstState:
                    return new TroopsKindId[1];
                case FormStates.SecondState:
                    return new[] {TroopsKindId.Defensive, TroopsKindId.Recon};
            }

            if (CurrentState.MineInfo.IsDynamicMine && CurrentState.OrderId == TroopsOrderId.Reinforcement)
            {
                return new[] {TroopsKindId.Defensive, TroopsKindId.Recon};
            }
            return new[] { TroopsKindId.All };
        }

        private void SetTroopsInfo(UserReadContext user)
        {
            // Intelligence filters on recon troops, and every other order on attacking troops.
            CurrentState.Filter.KindIdfilter = CurrentState.OrderId == TroopsOrderId.Intelligence ?
                TroopsKindId.Recon : TroopsKindId.Attacking;
            _sectorTroops = TroopsFilterHelper.GetFilteredTroops(user, CurrentState.Filter.CategoryFilter, CurrentState.FilterSettings);
            // Bunker troops are fetched with default filter settings, because the bunker category
            // needs no target or owner.
            _bunkerTroops = _bunkerTroopsVisiblity
                                ? TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker, default(TroopsFilterHelper.FilterSettings))
                                : null;
            _allTroops = _bunkerTroops == null ? _sectorTroops : 
                                           TroopsSendingHelper.AddTwoDictionaries(_sectorTroops, _bunkerTroops);
            // The limit is read for the target id cast to int, so a target outside int range would
            // be truncated.
            _consumptionLimit = user.Units.GetTroopsLimitConsumption(
                (int)(CurrentState.FilterSettings.TargetId.Value), false);
            _troops = SetCurrTroops(ConsiderBunkerTroopsOn);
            // The owner type is Enemy when there is no owner or the owner is the current user, and
            // Ally otherwise.
            TroopsInfo.Set(user, _allTroops, CurrentState.Filter,
                !CurrentState.FilterSettings.OwnerId.HasValue || CurrentState.FilterSettings.OwnerId == AppModel.UserId ?
                TroopsOwnerType.Enemy : TroopsOwnerType.Ally, _bunkerTroops, TroopsUsageType.Selectable);
            // RefreshParameters is passed as the item callback, so each amount change in the list
            // recomputes consumption and filters.
            TroopsList.Set(TroopsInfo.GetSectorAndBunkerTroopsList(user, RefreshParameters, null,
                _bunkerTroopsVisiblity, GetTroopsKindIds()));
        }

        /// <summary>
        /// With considerEquality, the check is a local strict comparison: limit 100 with 100
        /// selected is not reached, while 100.5 is. Without it, the units model checks the saved
        /// sector payload (an empty payload when none) and the saved bunker troops.
        /// </summary>
        private bool CheckIfConsumptionLimitWasReached(UserReadContext user, bool considerEquality)
        {
            if (considerEquality)
            {
                return _consumptionLimit - _selectedTroopsConsumption < 0;
            }
            return user.Units.TroopsLimitIsReached((int)CurrentState.FilterSettings.TargetId.Value,
                ((CurrentState.SelectedSectorTroopsPayload == null) ?
                    new TroopsPayload() : CurrentState.SelectedSectorTroopsPayload), CurrentState.SelectedBunkerTroops);
        }

        /// <summary>
        /// A kind counts as filled when some of it is selected and its consumption is at least what
        /// the suitable troops of that kind would use within the spare consumption plus the kind's
        /// own share.
        /// </summary>
        private bool CheckKindIdConsumtion(UserReadContext user, TroopsKindId kindId, double spareConsumption)
        {
            var kindIdConsumption = TroopsKindIdFiltersHelper.GetSelectedKindIdConsumption(user, kindId, TroopsList);
            var suitableTroopsConsumption = GetSuitableTroopsConsumption(user, kindId,
                spareConsumption + kindIdConsumption, false);
            return (kindIdConsumption > double.Epsilon && kindIdConsumption >= suitableTroopsConsumption);
        }

        /// <summary>
        /// Bunker mode always passes. Otherwise the send proceeds only when the units-model check
        /// returns true, and a false result shows the limit-reached notice.
        /// </summary>
        private bool CheckConsumption(UserReadContext user)
        {
            if (_ignoreConsumptionLimit || CheckIfConsumptionLimitWasReached(user, false))
            {
                return true;
            }
            TroopsSendingHelper.OnConsumptionLimitWasReached(user);
            return false;
        }

        /// <summary>
        /// The troop source depends on two flags: sector or sector-plus-bunker, and full
        /// dictionaries or only unselected items. Every call here passes false, so the full
        /// dictionaries are used.
        /// </summary>
        private double GetSuitableTroopsConsumption(UserReadContext user, TroopsKindId kindId, double spareConsumption, bool baseOnCurrSelection)
        {
            var troops = !ConsiderBunkerTroopsOn ? (!baseOnCurrSelection ? _sectorTroops :
                                                    TroopsList.GetUnselectedTroops(false)) :
                         (!baseOnCurrSelection ? _allTroops : TroopsList.GetUnselectedTroops());
            double troopsComsumption;
            TroopsKindIdFiltersHelper.GetComsumptionSuitableTroops(user, kindId, troops, spareConsumption,
                CurrentState.OrderId, out troopsComsumption);
            return troopsComsumption;
        }

        /// <summary>
        /// Consumption is measured with the kind already unselected by the caller. Selection is
        /// allowed in bunker mode, when the limit is not exceeded and some suitable troops fit, or
        /// when the helper reports exactly -1.
        /// </summary>
        private bool CheckConsumptionOnTypeSelection(UserReadContext user, TroopsKindId kindId)
        {
            var limitWasReached = CheckIfConsumptionLimitWasReached(user, true);
            var consumptionRest = _consumptionLimit - _selectedTroopsConsumption;
            double troopsComsumption = GetSuitableTroopsConsumption(user, kindId, consumptionRest, false);
            if (_ignoreConsumptionLimit || (!limitWasReached && troopsComsumption > 0) ||
                (Math.Abs(troopsComsumption - (-1)) <= double.Epsilon))
            {
                return true;
            }
            TroopsSendingHelper.OnConsumptionLimitWasReached(user);
            return false;
        }

        /// <summary>
        /// Asks the helper for troops of this kind that fit the remaining consumption, taken from
        /// the current list; a null result leaves the selection unchanged.
        /// </summary>
        private void SelectConsumptionAvailableTroops(UserReadContext user, TroopsKindId kindId,
                                                      TroopsOrderId orderId)
        {
            var consumptionRest = _consumptionLimit - _selectedTroopsConsumption;
            var selectedTroopsDict = new Dictionary<int, long>();
            var troops = TroopsKindIdFiltersHelper.GetComsumptionSuitableTroops(user, kindId,
                                                                        TroopsList.GetTroopsDictionary(ConsiderBunkerTroopsOn),
                                                                        consumptionRest, orderId);

            if (troops == null)
            {
                return;
            }

            Dictionary<int, long> troopsSelectedFromSector;
            // With bunker troops counted, the helper's result is split: one part matches the
            // sector troops, and the rest is selected with the bunker flag used elsewhere.
            if (ConsiderBunkerTroopsOn)
            {
                TroopsSendingHelper.MergeDictionary(troops.CountByType, _sectorTroops, out troopsSelectedFromSector, out selectedTroopsDict);
            }
            else
            {
                troopsSelectedFromSector = troops.CountByType;
            }

            if (troopsSelectedFromSector.Count > 0)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, troopsSelectedFromSector, false);
            }
            if (selectedTroopsDict.Count > 0)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, selectedTroopsDict, true);
            }
        }

        /// <summary>
        /// GetSelectedTroops must run first, because the consumption figure below is computed from
        /// the payload it builds.
        /// </summary>
        private void RefreshParameters(UserReadContext user)
        {
            if (CurrentState == null)
            {
                return;
            }
            GetSelectedTroops();
            // Takes the absolute Money value rounded to two decimals; for example, -12.3456
            // becomes 12.35.
            _selectedTroopsConsumption = Math.Round(Math.Abs(user.Troops.GetPureTroopsConsumption(_allSelectedTroopsPayload.Troops).Money), 2);
            double speed, resCount;
            ResourceTypeId typeId;
            GetDynamicMineParameters(user, out speed, out resCount, out typeId);
            var param = new TroopsBattlePrametersContext.Params
                {
                    Troops = TroopsList,
                    GeneralTroopsPayload = _allSelectedTroopsPayload,
                    LoadLocations = LoadLocations,
                    SelectedTroopsConsumption = _selectedTroopsConsumption,
                    ConsumptionLimit = _consumptionLimit,
                    IsDinamicMineAttack = _formState != FormStates.Usual,
                    MiningSpeed = speed,
                    ResourceCount = resCount,
                    ResourceType = typeId
                };
            // Progress is fed the items still unselected.
            Progress.Set(user, CurrentState.MineInfo.LocationRef, TroopsList.GetUnselectedTroops());
            BattlesParameters.RefreshParameters(user, param);

            // Runs last so the filter buttons reflect the consumption just computed.
            CheckKindIdTroopsSelection(user);
        }

        /// <summary>
        /// Falls back to Money, speed 1 and zero resources for non-mine targets or an unknown note.
        /// A resolved location takes precedence over the note.
        /// </summary>
        private void GetDynamicMineParameters(UserReadContext user, out double speed, out double resCount, out ResourceTypeId typeId)
        {
            typeId = ResourceTypeId.Money;
            speed = 1;
            resCount = 0;
            if (!CurrentState.MineInfo.IsDynamicMine)
            {
                return;
            }
            if (!CurrentState.MineInfo.LocationRef.IsNull)
            {
                var location = CurrentState.MineInfo.LocationRef.Get(user);
                var mine = location.GameData.MineData.DynamicMineData;
                speed = mine.MiningSpeed;
                resCount = mine.Resources;
                typeId = location.GameData.MineData.ResourceTypeId ?? ResourceTypeId.Money;
            }
            else if (CurrentState.MineInfo.DynamicLocationNote != null)
            {
                // The note is looked up again by MineInfo.Id rather than taken from
                // DynamicLocationNote.
                var note = AppModel.LocationNotes[CurrentState.MineInfo.Id];
                if (note == null)
                {
                    return;
                }
                speed = user.Technologies.GetDynamicMineMiningSpeed(note);
                resCount = note.MineInfo.Resources ?? 0;
                typeId = note.MineInfo.ResourceTypeId ?? ResourceTypeId.Money;
            }
        }

        private Dictionary<int, long> SetCurrTroops(bool considerBuncer)
        {
            return !considerBuncer ? _sectorTroops : _allTroops;
        }

        /// <summary>
        /// Sector items are selected from the saved payload, and bunker items from the saved troop
        /// counts with the bunker flag.
        /// </summary>
        private void SetPreviouslySavedTroopsSelection()
        {
            var payload = CurrentState.SelectedSectorTroopsPayload;
            var bunkerTroops = CurrentState.SelectedBunkerTroops;
            if (payload != null)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, payload, false);
            }
            if (bunkerTroops != null)
            {
                TroopsSendingHelper.SelectCustomTroops(TroopsList, bunkerTroops.CountByType, true);
            }
        }

        /// <summary>
        /// With a limit, only the troops that fit the remaining consumption are chosen; in bunker
        /// mode every troop of the kind is selected.
        /// </summary>
        private void SelectKindIdTroops(UserReadContext user, TroopsKindId kindId)
        {
            if (!_ignoreConsumptionLimit)
            {
                SelectConsumptionAvailableTroops(user, kindId, CurrentState.OrderId);
            }
            else
            {
                TroopsSendingHelper.SelectAllKindIdTroops(TroopsList, kindId);
            }
        }

        /// <summary>
        /// All matches every item, and any other kind matches items whose KindId equals it.
        /// Afterwards a fresh read context recomputes parameters and filter states.
        /// </summary>
        private void UnSelectTroops(TroopsKindId kindId)
        {
            foreach (var t in TroopsList.Where(t => kindId == TroopsKindId.All || t.KindId.Value == (int)(kindId)))
            {
                t.SendTroop.UnselectMaxTroopsAmount();
            }
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                RefreshParameters(user);
            }
        }

        /// <summary>
        /// Forward directions use the form's order, and other directions use Return. The bunker
        /// selection is stored in State only when the consumption limit applies, so bunker mode
        /// leaves it as it was.
        /// </summary>
        private void GetSelectedTroops()
        {
            var order = _directionForward  ? CurrentState.OrderId : TroopsOrderId.Return;
            _allSelectedTroopsPayload = TroopsSendingHelper
                .GetSelectedTroopsPayload(TroopsList, null, order, CurrentState.FilterSettings.TowerUnitSlotId);
            CurrentState.SelectedSectorTroopsPayload = TroopsSendingHelper
                .GetSelectedTroopsPayload(TroopsList, true, order, CurrentState.FilterSettings.TowerUnitSlotId);
            if (!_ignoreConsumptionLimit)
            {
                CurrentState.SelectedBunkerTroops = TroopsSendingHelper
                    .GetTroops(TroopsSendingHelper.GetSelectedTroopsDictionary(TroopsList, false));
            }
        }

        /// <summary>
        /// The kind is cleared first so its consumption is freed before the check; if the check
        /// fails, the kind stays cleared.
        /// </summary>
        private void SelectKindIdTroops(TroopsKindId troopsKindId)
        {
            if (_unitSuccessfullySent)
            {
                return;
            }
            UnSelectTroops(troopsKindId);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!CheckConsumptionOnTypeSelection(user, troopsKindId))
                {
                    return;
                }
                SelectKindIdTroops(user, troopsKindId);
                RefreshParameters(user);
            }
        }

        /// <summary>
        /// Auto-selection is offered at experience level 20 or below, outside the mine steps, and
        /// runs only for forward directions; otherwise the list starts fully unselected.
        /// </summary>
        private void SetCustomKindIdTroopsSelection(UserReadContext user)
        {
            TroopsAutoSelection.Set((user.Experience.Level <= 20) && _formState == FormStates.Usual);
            if (TroopsAutoSelection && _directionForward)
            {
                CustomTroopsSelection(CurrentState.OrderId);
            }
            else
            {
                UnSelectTroops(TroopsKindId.All);
            }
        }

        /// <summary>
        /// Skipped when the filters report no troops; otherwise each filter's highlight is
        /// recomputed from the same remaining consumption.
        /// </summary>
        private void CheckKindIdTroopsSelection(UserReadContext user)
        {
            if (!KindIdFilters.TroopsExistance)
            {
                return;
            }
            var consumptionRest = _consumptionLimit - _selectedTroopsConsumption;

            foreach (var filter in KindIdFilters.Filters)
            {
                var filterActivity = CheckTroopsKindSelectionActivity(user, filter.KindId, consumptionRest, KindIdFilters);
                filter.SetSelection(filterActivity);
            }
        }

        /// <summary>
        /// Attack, robbery and occupation pick attacking troops, reinforcement picks defensive,
        /// intelligence picks recon, and any other order picks All.
        /// </summary>
        public void CustomTroopsSelection(TroopsOrderId orderId)
        {
            var troopsKindId = TroopsKindId.All;
            switch (orderId)
            {
                case TroopsOrderId.Attack:
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    troopsKindId = TroopsKindId.Attacking;
                    break;
                case TroopsOrderId.Reinforcement:
                    troopsKindId = TroopsKindId.Defensive;
                    break;
                case TroopsOrderId.Intelligence:
                    troopsKindId = TroopsKindId.Recon;
                    break;
            }
            SelectKindIdTroops(troopsKindId);
        }

        /// <summary>
        /// A filter shows as active when its kind is filled up to the limit, when all of its troops
        /// are selected, or, for All, when no other filter is in the On state.
        /// </summary>
        public bool CheckTroopsKindSelectionActivity(UserReadContext user, TroopsKindId kindId, double spareConsumption, TroopsSendingFiltersContext filters)
        {
            return (!_ignoreConsumptionLimit && CheckKindIdConsumtion(user, kindId, spareConsumption))
                   || TroopsKindIdFiltersHelper.CheckIfAllKindIdTroopsSelected(TroopsList, kindId,
                                                                               ConsiderBunkerTroopsOn)
                   || (kindId == TroopsKindId.All && filters != null &&
                       filters.Filters.All(f => f.KindId == kindId || f.SelectionStateid != (int)TroopsSendingFilterItemState.OnState));
        }

        private void SetCommandCenterRef(UserReadContext user)
        {
            // The first command center in the sector, kept only to pass on after a successful
            // send.
            var commandCenter =
                user.Sector.GetBuildingsByType(BuildingTypeId.CommandCenter).FirstOrDefault();
            _commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
        }

        /// <summary>
        /// Passed to the header and battle parameters. It shows the loading flag while the command
        /// starts, and on success marks the form dirty so Refresh runs with the loaded locations.
        /// </summary>
        private void LoadLocations()
        {
            var cmd = new GetLocationsCmd();
            cmd.IfStarting(cmd2 => IsLoading.Set(true))
               .IfOk(cmd2 =>
               {
                   IsLoading.Set(false);
                   MarkAsDirty();
               })
               .Execute();
        }

        private void SendTroops(TroopsPayload troopsPayload, Troops bunkerTroops)
        {
            if (_unitSuccessfullySent)
            {
                return;
            }

            if (CurrentState.FilterSettings.TargetId == null)
            {
                Log.Error("TroopsSendingContext.SendTroops: Unable to send troops because required data missing - CurrentState.FilterSettings.TargetId!");
                return;
            }
            // Set before the null payload check; each early return below clears it again.
            _isSendingInProgress = true;

            if (CurrentState.SelectedSectorTroopsPayload == null)
            {
                _isSendingInProgress = false;
                return;
            }

            // A Return from a tower slot uses the tower command with the absolute target id; every
            // other send goes through UnitSendCmd, which also needs OwnerId.
            if (CurrentState.SelectedSectorTroopsPayload.Order == TroopsOrderId.Return
                && CurrentState.FilterSettings.TowerUnitSlotId != null)
            {
                 new ReturnUnitFromTowerSlotCmd(Math.Abs(CurrentState.FilterSettings.TargetId.Value),
                                                CurrentState.FilterSettings.TowerUnitSlotId.Value, troopsPayload, false)
                    .IfOk(cmd =>
                        {
                            // Clearing all items on success also refreshes parameters before the
                            // success flag locks the form.
                            UnSelectTroops(TroopsKindId.All);
                            OnOkSendTroopsActions();
                        })
                    .IfFinished(cmd => OnFinishedSendTroopsActions())
                    .Execute();
                return;
            }
            if (CurrentState.FilterSettings.OwnerId == null)
            {
                Log.Error("TroopsSendingContext.SendTroops: Unable to send troops because required data missing - CurrentState.FilterSettings.OwnerId!");
                _isSendingInProgress = false;
                return;
            }

            // On error, the user is taken back to the previous form.
            new UnitSendCmd(CurrentState.FilterSettings.OwnerId.Value,
                            CurrentState.FilterSettings.TargetId.Value,
                            null,
                            troopsPayload,
                            CurrentState.FilterSettings.MapObjTypeId,
                            bunkerTroops)
                .IfOk(cmd =>
                    {
                        UnSelectTroops(TroopsKindId.All);
                        OnOkSendTroopsActions();
                    })
                .IfFinished(cmd => OnFinishedSendTroopsActions())
                .IfError(cmd => ShowPreviousForm())
                .Execute();
        }

        /// <summary>
        /// In SecondState, the first-step form opened earlier is still on the stack, so that entry
        /// is removed before returning.
        /// </summary>
        private void ShowPreviousForm()
        {
            if (_formState == FormStates.SecondState)
            {
                AppViewModel.Forms.RemovePrevious();
            }
            AppViewModel.Forms.OpenPrevious();
        }

        private void OnOkSendTroopsActions()
        {
            // From here on, selection, refresh and send handlers return early until OnEnabled
            // resets the flag.
            _unitSuccessfullySent = true;
            LockSendButton.Set(true);
            CurrentState.SelectedBunkerTroops = null;
            CurrentState.SelectedSectorTroopsPayload = null;
            TroopsSendingHelper.OnUnitSuccesfullySend(null, _ignoreConsumptionLimit,
                                                      CurrentState.FilterSettings.OwnerId == AppModel.UserId,
                                                      _commandCenterRef, CurrentState.FromGlobalMap);
        }

        /// <summary>
        /// Runs after the command finishes. It also unblocks the waiting view that a repeated click
        /// blocks.
        /// </summary>
        private void OnFinishedSendTroopsActions()
        {
            _isSendingInProgress = false;
            CurrentState.SelectedBunkerTroops = null;
            CurrentState.SelectedSectorTroopsPayload = null;
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
        }

        /// <summary>
        /// The checks run in order: app active and not yet sent, no send running, a non-empty
        /// selection, consumption, the mine-step switch, attack checks, second-step guards, then
        /// the send.
        /// </summary>
        public void OnClickSendTroops()
        {
            if (!AppModel.IsActive || CurrentState == null || _unitSuccessfullySent)
            {
                return;
            }
            if (_isSendingInProgress)
            {
                // A click during a running send only blocks input until
                // OnFinishedSendTroopsActions unblocks it.
                AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                return;
            }

            if (!TroopsSendingHelper.CheckTroopsSelection(_allSelectedTroopsPayload))
            {
                return;
            }

            var info = CurrentState.MineInfo;
            var troops = _allSelectedTroopsPayload.Troops;
            // An empty bunker selection is sent as null.
            var bunkerTroops = CurrentState.SelectedBunkerTroops == null || 
                CurrentState.SelectedBunkerTroops.IsEmpty ? null : CurrentState.SelectedBunkerTroops;
            using(var user = AppModel.ReadUser())
            {
                if (!CheckConsumption(user))
                {
                    return;
                }

                // The first occupation step does not send. It saves the selection, moves MineInfo
                // to SecondState and opens the form again with the same State.
                if (info.FormState == FormStates.FirstState)
                {
                    info.FormState = FormStates.SecondState;
                    info.SaveTroops(CurrentState.SelectedSectorTroopsPayload, CurrentState.SelectedBunkerTroops);
                    AppViewModel.Forms.Open(FormType.TroopsSendingForm, CurrentState);
                    return;
                }

                // Attack orders outside the second mine step must pass the recon check, and in
                // Usual state also the defence check, which is given a callback that sends the
                // same selection.
                if (TroopsSendingHelper.AttackOrderType.Contains(CurrentState.OrderId) && _formState != FormStates.SecondState)
                {
                    if (!TroopsKindIdFiltersHelper.CheckReconSelectionForAttack(troops))
                    {
                        return;
                    }
                    if (_formState == FormStates.Usual &&
                        !TroopsKindIdFiltersHelper
                             .CheckDefenceSelectionForAttack(user, troops, () =>
                                 SendTroops(CurrentState.SelectedSectorTroopsPayload, bunkerTroops)))
                    {
                        return;
                    }
                }
            }

            if (info.FormState == FormStates.SecondState)
            {
                // The second step refuses to send without capacity or free harvester slots.
                if (BattlesParameters.Capacity < 1)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-lowCapacity"),
                                                        DialogResult.Ok, true, color: ButtonColor.Red);
                    return;
                }
                if (HarvestersCount == 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-dynamicMine-sendingError"),
                                                        DialogResult.Ok, true, color: ButtonColor.Red);
                    return;
                }

                if (info.SelectedSectorTroopsPayload != null && info.SelectedSectorTroopsPayload.Troops != null)
                {
                    // The first-step sector troops are added into the current payload, so one
                    // command carries both steps.
                    CurrentState.SelectedSectorTroopsPayload.Troops.AddTroops(info.SelectedSectorTroopsPayload.Troops);
                }
                if (info.SelectedBunkerTroops != null && info.SelectedBunkerTroops.CountByType.Count > 0)
                {
                    // The bunker troops can be null here when the second step selected none, so a
                    // container is created for the first-step ones.
                    if (bunkerTroops == null)
                    {
                        bunkerTroops = new Troops();
                    }
                    bunkerTroops.AddTroops(info.SelectedBunkerTroops);
                }
            }
            SendTroops(CurrentState.SelectedSectorTroopsPayload, bunkerTroops);
        }

        /// <summary>
        /// Toggles whether bunker troops count and refreshes the filter highlights; _troops is
        /// switched afterwards, and KindIdFilters receives it on the next Refresh.
        /// </summary>
        public void OnCheckBoxClick()
        {
            if (_unitSuccessfullySent)
            {
                return; 
            }
            ConsiderBunkerTroopsOn.Set(!ConsiderBunkerTroopsOn);
            using(var user = AppModel.ReadUser())
            {
                KindIdFilters.RefreshSelection(user);    
            }
            _troops = SetCurrTroops(ConsiderBunkerTroopsOn);
        }

        public void OnBonusClick()
        {
            // An EffectState of None opens the defence bonus, the same as DeffenceEffect.
            var effectType = (int)(EffectState) == (int)(EffectItemStates.AttackEffect) ?
                EffectTypeId.AttackPrimarybonusForAttack : EffectTypeId.AttackPrimarybonusForDefence;
            AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, BuyAndUseItemParamsBuilder.Build(effectType));
        }

        public void OnProgressButtonClick()
        {
            // Selects every troop in _allTroops with the non-bunker flag, then runs the normal
            // send path with all its checks.
            TroopsSendingHelper.SelectCustomTroops(TroopsList, _allTroops, false);
            OnClickSendTroops();
        }

        public override void OnCloseClick()
        {
            // Clears the selection so its troops are not kept in State for a later opening.
            UnSelectTroops(TroopsKindId.All);
            base.OnCloseClick();
        }

        public override void OnBackClick()
        {
            UnSelectTroops(TroopsKindId.All);
            // Going back from the second step restores the first step with its saved troops. It
            // removes the earlier first-step entry, opens a new first-step form on the same State,
            // then removes the entry before it.
            if (_formState == FormStates.SecondState)
            {
                CurrentState.MineInfo.FormState = TroopsSendingContext.FormStates.FirstState;
                CurrentState.SelectedSectorTroopsPayload = CurrentState.MineInfo.SelectedSectorTroopsPayload;
                CurrentState.SelectedBunkerTroops = CurrentState.MineInfo.SelectedBunkerTroops;
                AppViewModel.Forms.RemovePrevious();
                AppViewModel.Forms.Open(FormType.TroopsSendingForm, CurrentState);
                AppViewModel.Forms.RemovePrevious();
            }
            else
            {
                base.OnBackClick();    
            }
        }
    }
}
