/*
 * Drives the progress bar and instant-boost button for one quest row, reading the quest state from
 * the user model. Set binds a quest and resets per-quest state, and SetRequiredObject can bind the
 * scene object whose construction the quest depends on. Subscribe listens for the quest's state
 * changes and for normalized ticks. Refresh and RefreshOnNormalized both call UpdateProgress, and
 * Refresh also sets visibility and boost pricing through SetBoostInfo. Progress value and time
 * left are written only while the _restarted flag is set; Set raises that flag and UpdateProgress
 * clears it once a time value is known. OnBoostClick either buys a free boost directly or opens
 * the boost form.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Boost;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Boost;

namespace Assets.ViewModel.Forms.Quests
{
    public class QuestProgressContext : RefreshableContext
    {
        private UserRef<QuestState> _questStateRef;
        private UserRef<SceneObject> _requiredUserRef;
        /// <summary>
        /// _requiredAmount and _doneAmount are recomputed on each UpdateProgress. They stay null
        /// when the completion kind sets no count, for example a technology quest.
        /// </summary>
        private int? _requiredAmount;
        private int? _doneAmount;
        /// <summary>
        /// While true, UpdateProgress and ShowFinalTutorialQuestProgress write ProgressValue and
        /// ProgressTimeLeft. Once it is cleared, only the title and the empty flag follow the
        /// model.
        /// </summary>
        private bool _restarted;
        private bool _troopConstructionInProgress;
        /// <summary>
        /// Troop order found by SetBoostInfo for single-unit troop quests. It is reset at the start
        /// of each SetBoostInfo call and read later by OnBoostClick.
        /// </summary>
        private UserRef<TroopsOrder> _requiredTroopOrderRef;
        private int? _troopOrderTypeId;
        public event Action<UserReadContext> OnRefreshed;

        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly StringProperty ProgressTitle = new StringProperty();
        public readonly BoolProperty BoostButtonVisibility = new BoolProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty IsEnoughRes = new BoolProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly BoolProperty IsEmptyProgress = new BoolProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly BoolProperty ProgressVisibility = new BoolProperty();

        /// <summary>
        /// Rebinds the quest: it clears the required object and the troop flag, zeroes time left,
        /// and raises _restarted so the next update seeds the bar. ProgressVisibility is forced on
        /// for prototype 200184 and off for any other quest without completions; otherwise Refresh
        /// decides it.
        /// </summary>
        public void Set(UserRef<QuestState> questStateRef)
        {
            _restarted = true;
            _questStateRef = questStateRef;
            _requiredUserRef = default(UserRef<SceneObject>);
            _troopConstructionInProgress = false;
            ProgressTimeLeft.Set(0);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var questState = _questStateRef.Get(user);
                var isFinalQuest = questState.PrototypeId == 200184;
                if (isFinalQuest)
                    ProgressVisibility.Set(true);

                if (questState.Completions == null && !isFinalQuest)
                {
                    ProgressVisibility.Set(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Only stores the reference; nothing refreshes here, so the object is picked up on the
        /// next Refresh or tick.
        /// </summary>
        public void SetRequiredObject(UserRef<SceneObject> userRef)
        {
            _requiredUserRef = userRef;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // No quest is set (a list's empty recommended row) or the quest is gone.
            var questState = _questStateRef.Get(user);
            if (questState == null || questState.Completions == null
                && questState.PrototypeId != 200184)
                return;

            // Normalized ticks drive RefreshOnNormalized, which keeps time left moving until one
            // of the refresh methods disables the ticks again.
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Per-tick update. With no first completion it shows the tutorial counter instead. Ticks
        /// are turned off once the required object exists and is either not under construction or
        /// has no time left. With no required object they keep running.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var questState = _questStateRef.Get(user);
            // Only the first completion is used, so a present Completions array must hold at least
            // one entry.
            var questCompletion = questState.Completions != null ? questState.Completions[0] : null;
            if (questCompletion == null)
            {
                ShowFinalTutorialQuestProgress(user, questState);
                return;
            }

            var sceneObject = _requiredUserRef.Get(user);
            UpdateProgress(user, questCompletion);

            if (sceneObject == null
                || (sceneObject.ConstructionInfo.IsInProgress && ProgressTimeLeft != null && Math.Abs(ProgressTimeLeft.Value) > double.Epsilon))
                return;

            Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Full update: progress, bar visibility and boost info, then the OnRefreshed callback.
        /// Quests without completions, including prototype 200184, return early here and are only
        /// updated by RefreshOnNormalized.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var questState = _questStateRef.Get(user);
            if (questState == null || questState.Completions == null)
                return;

            var questCompletion = questState.Completions[0];
            var sceneObject = _requiredUserRef.Get(user);
            UpdateProgress(user, questCompletion);
            
            // The bar shows for an uncompleted quest in three cases: the required object is being
            // built, the quest counts more than one item (for example 2 of 5), or the quest is
            // prototype 200184.
            ProgressVisibility.Set(questState.StateId != QuestStateId.Completed
              && ((sceneObject != null && sceneObject.ConstructionInfo.IsInProgress)
                  || (_doneAmount.HasValue && _requiredAmount.HasValue && _requiredAmount.Value > 1)
                  || questState.PrototypeId == 200184));

            SetBoostInfo(user, sceneObject, questCompletion);

            if (!_questStateRef.IsNull && questState.StateId == QuestStateId.Completed)
            {
                Subscriber.DisableOnNormalized();
            }
            if (OnRefreshed != null)
                OnRefreshed.Invoke(user);
            // When time left is zero, ticks stop; a quest with no timer therefore stops ticking
            // after its first Refresh.
            if (ProgressTimeLeft != null && Math.Abs(ProgressTimeLeft.Value) < double.Epsilon)
                Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Uses the first non-null completion kind, checked in the order building, troops,
        /// technology, stats, battle. It fills progress (0 to 1), title and seconds; the building,
        /// troop and technology kinds delegate to model helpers through out parameters.
        /// </summary>
        private void UpdateProgress(UserReadContext user, QuestCompletion questCompletion)
        {
            if (questCompletion == null)
                return;

            var progress = 0.0f;
            var title = string.Empty;
            double? seconds = 0;
            var sceneObject = _requiredUserRef.IsNull ? null : _requiredUserRef.Get(user);
            _requiredAmount = null;
            _doneAmount = null;

            var questByBuilding = questCompletion.ByBuilding;
            var questByTroops = questCompletion.ByTroops;
            var questByTechnology = questCompletion.ByTechnology;
            var questByStats = questCompletion.ByStats;
            var questByBattle = questCompletion.ByBattle;
            if (questByBuilding != null)
            {
                _requiredAmount = questByBuilding.CountRequired;
                user.Sector.GetBuildingQuestImplProgress(questCompletion, sceneObject, out progress, out title, out seconds);
                _doneAmount = questByBuilding.CountBuilt;
            }
            else if (questByTroops != null)
            {
                _requiredAmount = (int) questByTroops.CountRequired;
                user.Troops.GetTroopsQuestImplProgress(questCompletion, out progress, out title, out seconds);
                _doneAmount = (int) questByTroops.CountBuilt;

                // A troop quest with a single required unit is boosted through its troop order
                // rather than a scene object; this flag is cleared only in Set.
                if (_requiredAmount == 1)
                    _troopConstructionInProgress = true;
            }
            else if (questByTechnology != null)
            {
                user.Technologies.GetTechnologyQuestImplProgress(questCompletion, sceneObject, out progress, out title, out seconds);
            }
            else if (questByStats != null)
            {
                var value =
                    (int)user.Stats.GetValue(questByStats.StatsTypeId);

                // Clamps the value to the requirement so the bar never passes full: a value of 12
                // with 10 required gives progress 1.0 and title 10/10.
                value = value > questCompletion.ByStats.ValueRequired
                    ? (int)questByStats.ValueRequired
                    : value;

                progress = value / (float)questByStats.ValueRequired;
                title = $"{value}/{questByStats.ValueRequired}";

                _requiredAmount = (int) questByStats.ValueRequired;
                _doneAmount = value;
            }
            else if (questByBattle != null)
            {
                // Robbery-count progress applies only when no resource target is set; when a
                // target exists, the resource branch below runs instead.
                if (questByBattle.InitialRobberyCount.HasValue && !questByBattle.TargetResources.HasValue)
                {
                    var done = questByBattle.RobberyCount;
                    var required = questByBattle.InitialRobberyCount;
                    var bonus = done > required ? questByBattle.InitialRobberyCount.Value : done;
                    progress = bonus / (float)required;
                    title = $"{bonus}/{required}";
                    _requiredAmount = questByBattle.InitialRobberyCount;
                    _doneAmount = bonus;
                }

                if (questByBattle.TargetResources.HasValue)
                {
                    // Gathered resources are clamped to the target, so 1500 gathered against 1000
                    // shows 1000/1000.
                    var done = (int)questByBattle.GotResources;
                    var required = questByBattle.TargetResources;
                    var bonus = done > required ? (int)questByBattle.TargetResources.Value : done;
                    // Floating-point division, so e.g. 300/1000 gives 0.3.
                    progress = bonus / (float)questByBattle.TargetResources.Value;

                    title = $"{bonus}/{questByBattle.TargetResources}";
                    _requiredAmount = (int)questByBattle.TargetResources.Value;
                    _doneAmount = bonus;
                }
            }
            IsEmptyProgress.Set(!string.IsNullOrEmpty(title));
            ProgressTitle.Set(title);
            // A null seconds value leaves _restarted set, so the next update seeds value and time
            // left again.
            if (!_restarted)
                return;

            ProgressValue.Set(progress);
            ProgressTimeLeft.Set(seconds.HasValue ? (float)seconds.Value : 0);
            if (seconds != null)
                _restarted = false;
        }
        
        /// <summary>
        /// Prices the boost in gold, where 0 means free. Single-unit troop quests use the instant
        /// troop order price, other quests the required object's instant boost price. If the troop
        /// order is not found, it returns before any boost property changes, leaving the earlier
        /// values.
        /// </summary>
        private void SetBoostInfo(UserReadContext user, SceneObject sceneObject, QuestCompletion questCompletion)
        {
            var questState = _questStateRef.Get(user);
            int boostCost = 0;
            _troopOrderTypeId = null;
            _requiredTroopOrderRef.Reset();
            if (_troopConstructionInProgress)
            {
                var questTroopsOrder = user.Troops.GetTroopQuestSceneObject(questCompletion);
                if (questTroopsOrder == null)
                    return;

                boostCost = (int)user.Shop.GetInstantTroopsOrderPrice(questTroopsOrder).GoldMoney;
                _requiredTroopOrderRef = new UserRef<TroopsOrder>(user, questTroopsOrder);
                _troopOrderTypeId = questTroopsOrder.TypeId;
            }
            else if (sceneObject != null)
            {
                var resBoostCost = user.Shop.GetInstantObjectBoostPrice(sceneObject);
                if (resBoostCost != null)
                    boostCost = (int)resBoostCost.GoldMoney;
            }

            FreeBoost.Set(boostCost == 0);
            BoostText.Set(FreeBoost
                ? Localizer.Instance.Localize("forms-techInfo-freeBoost")
                : Localizer.Instance.Localize("forms-techInfo-boost"));

            BoostCost.Set(boostCost);
            IsEnoughRes.Set(user.Resources.Raw.GoldMoney >= boostCost);

            // The button shows for an uncompleted quest in two cases. Either the required object
            // is under construction and the quest has no count other than 1, or a troop order was
            // found for a troop quest.
            BoostButtonVisibility.Set(questState.StateId != QuestStateId.Completed
                && ((sceneObject != null && sceneObject.ConstructionInfo.IsInProgress && !(_requiredAmount.HasValue && _requiredAmount.Value != 1))
                    || (_troopConstructionInProgress && !_requiredTroopOrderRef.IsNull) /* Instant troops creation */));
        }

        /// <summary>
        /// Used only for prototype 200184. It counts completed tutorial quests against the static
        /// total, so 3 of 12 gives 0.25; with no total the progress is 0.
        /// </summary>
        private void ShowFinalTutorialQuestProgress(UserReadContext user, QuestState questState)
        {
            if (questState.PrototypeId != 200184)
                return;

            var doneAmount = user.Quests.GetCompletedTutorialQuestsAmount();
            var requiredAmount = StaticData.Current.QuestData.TutotialQuestsCount;
            var inscription = $"{doneAmount} / {requiredAmount}";
            var progress = requiredAmount.HasValue
                ? (float) doneAmount/requiredAmount.Value
                : 0;

            ProgressTitle.Set(inscription);
            IsEmptyProgress.Set(!string.IsNullOrEmpty(inscription));
            if (!_restarted)
                return;

            ProgressValue.Set(progress);
            ProgressTimeLeft.Set(0);
        }

        /// <summary>
        /// Maps the object kind to a boost type, checking building, then technology, then troops.
        /// Any other kind throws, and OnBoostClick does not catch the exception.
        /// </summary>
        private BoostTypeId GetBoostTypeId(SceneObject sceneObject)
        {
            if (sceneObject.IsBuilding)
                return BoostTypeId.InstantBuilding;
            if (sceneObject.IsTechnology)
                return BoostTypeId.InstantTechnology;
            if (sceneObject.IsTroops)
                return BoostTypeId.InstantTroopsQueue;
            throw new Exception("Uncommon BoostTypeId in QuestProgressContext");
        }

        /// <summary>
        /// Reads the references inside a user read and acts after releasing it. A free boost is
        /// bought at once: for a required object the context is then marked dirty, and for a troop
        /// order the previous form is reopened. A paid boost opens the boost form and prefers the
        /// troop order.
        /// </summary>
        public void OnBoostClick()
        {
            if (!AppModel.IsActive)
                return;
            BoostTypeId boostTypeId;
            long troopsOrderRefId = 0;
            using (var user = AppModel.ReadUser())
            {
                var sceneObject = _requiredUserRef.Get(user);
                // With neither a required scene object nor a troop order the click does nothing.
                if (sceneObject == null && _requiredTroopOrderRef.IsNull)
                    return;
                boostTypeId = sceneObject != null ? GetBoostTypeId(sceneObject) : BoostTypeId.InstantTroopsOrder;
                // The order id is captured while the user is open, because the free troop command
                // below takes a plain id.
                if (!_requiredTroopOrderRef.IsNull)
                    troopsOrderRefId = _requiredTroopOrderRef.Get(user).Id;
            }
            if (FreeBoost)
            {
                if (!_requiredUserRef.IsNull)
                {
                    new BuyBoostCmd(boostTypeId, _requiredUserRef)
                    .IfOk(cmd => { MarkAsDirty(); })
                    .Execute();
                }
                else if (!_requiredTroopOrderRef.IsNull)
                {
                    new BuyBoostCmd(BoostTypeId.InstantTroopsOrder, troopsOrderRefId)
                        .IfOk(cmd => { AppViewModel.Forms.OpenPrevious(); })
                        .Execute();
                }
                    
                return;
            }

            if (!_requiredTroopOrderRef.IsNull && _troopOrderTypeId.HasValue)
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_requiredTroopOrderRef, _troopOrderTypeId.Value));
            else if (!_requiredUserRef.IsNull)
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_requiredUserRef));
        }
    }
}
