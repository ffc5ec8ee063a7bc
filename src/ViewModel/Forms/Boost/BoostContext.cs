/*
 * A view model for a form that speeds up one running activity: a building or technology scene
 * object, a troops order, a whole troops queue group, units on their way back, a daily quest, or a
 * skill. The nested State normally carries a single target reference. From that reference it
 * derives the boost type and a shared ConstructionViewModelInfo with the timing data. Subscribe
 * calls Set, which builds the list of owned black-market boost items, the progress time and the
 * gold price, then watches model events for that target. Refresh closes or leaves the form once
 * the target stops progressing. OnBoost, via IfEnough, sends the purchase command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Boost
{
    public class BoostContext : FormContext<BoostContext.State>
    {
        #region Notify Properties

        /// <summary>
        /// StartValue is the progress fraction (0 to 1) at the moment of the last refresh, and
        /// LeftTime is the seconds remaining. Both are written by ResetProgress; LeftTime becomes
        /// PositiveInfinity when no timing is known.
        /// </summary>
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();
        /// <summary>
        /// DevelopTime is set by SetProgressTime in short format, and only while ShowDuration is
        /// true.
        /// </summary>
        public readonly StringProperty DevelopTime = new StringProperty();

        public readonly BoolProperty ShowDuration = new BoolProperty();

        /// <summary>
        /// FreeBoostLeftTime shows GetBoostLeftTime in full format, so it is the time remaining
        /// minus 5.1 minutes.
        /// </summary>
        public readonly StringProperty FreeBoostLeftTime = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        /// <summary>
        /// FreeBoost is true when the gold price is below 0.01 in magnitude. It is always false for
        /// daily quests.
        /// </summary>
        public readonly BoolProperty FreeBoost = new BoolProperty();
        /// <summary>
        /// HideButton is true while a boost item or boost command runs, and false again when it
        /// finishes.
        /// </summary>
        public readonly BoolProperty HideButton = new BoolProperty();

        /// <summary>
        /// TotalTrainingTime is filled only for the InstantTroopsQueue type.
        /// </summary>
        public readonly StringProperty TotalTrainingTime = new StringProperty();
        public readonly StringProperty UnitTypeName = new StringProperty();
        /// <summary>
        /// UnitsCount has the form "(done/total)" and is set only for InstantTroopsOrder in
        /// ResetProgress.
        /// </summary>
        public readonly StringProperty UnitsCount = new StringProperty();

        /// <summary>
        /// IsQueue, IsOrder and FreeBoostComing are all reset to false at the start of every Set,
        /// then raised for the matching type.
        /// </summary>
        public readonly BoolProperty IsQueue = new BoolProperty();
        public readonly BoolProperty IsOrder = new BoolProperty();

        public readonly BoolProperty FreeBoostComing = new BoolProperty();
        
        /// <summary>
        /// Boosts holds owned boost items in ascending order of AccelerationSeconds.
        /// </summary>
        public readonly Collection<BoostItemContext> Boosts = new Collection<BoostItemContext>();

        #endregion

        /// <summary>
        /// _boostCost is computed in SetBoostData and read by OnBoost. It stays null until the
        /// first SetBoostData, so OnBoost does nothing before then.
        /// </summary>
        private Model.Gameplay.Common.Resources _boostCost;

        public class State
        {
            /// <summary>
            /// QuestStateRef has no constructor; it is assigned through an object initializer on
            /// the parameterless State.
            /// </summary>
            public UserRef<QuestState> QuestStateRef;

            /// <summary>
            /// _boostType is cached once it is non-null. A null result, the units case, is not
            /// cached and is recomputed on every call.
            /// </summary>
            private BoostTypeId? _boostType;

            public State()
            {
            }

            public State(UserRef<SceneObject> soRef)
            {
                SoRef = soRef;
            }

            public State(UserRef<TroopsOrder> orderRef, long typeId)
            {
                OrderRef = orderRef;
                TypeId = typeId;
            }

            public State(TroopsGroupId troopsGroupId)
            {
                TroopsGroupId = troopsGroupId;
            }

            public State(UserRef<Unit> units)
            {
                UnitsRef = units;
            }

            public State(UserRef<Skill> skill)
            {
                SkillRef = skill;
            }

            public TroopsGroupId? TroopsGroupId { get; private set; }

            public UserRef<SceneObject> SoRef { get; private set; }

            public UserRef<TroopsOrder> OrderRef { get; private set; }

            public UserRef<Unit> UnitsRef { get; private set; }

            public UserRef<Skill> SkillRef { get; private set; }

            public SceneObject GetSceneObject(UserReadContext user)
            {
                return SoRef.Get(user);
            }

            public TroopsOrder GetTroopsOrder(UserReadContext user)
            {
                return OrderRef.Get(user);
            }

            public Skill GetSkill(UserReadContext user)
            {
                return SkillRef.Get(user);
            }

            public long? TypeId;

            /// <summary>
            /// A single instance is reused across calls and overwritten in place until
            /// ClearConstructionInfo drops it.
            /// </summary>
            private ConstructionViewModelInfo _constructionInfo;

            /// <summary>
            /// GetConstructionInfo refreshes the shared info on every call from the first set
            /// source, in this order: SoRef, OrderRef, TroopsGroupId, UnitsRef, QuestStateRef,
            /// SkillRef. For a quest without both start and deadline, nothing is written and the
            /// previous values remain.
            /// </summary>
            public ConstructionViewModelInfo GetConstructionInfo(UserReadContext user)
            {
                if (_constructionInfo == null)
                {
                    _constructionInfo = new ConstructionViewModelInfo();
                }

                if (!SoRef.IsNull)
                {
                    var constructionInfo = SoRef.Get(user).ConstructionInfo;
                    _constructionInfo.Set(constructionInfo);
                }
                else if (!OrderRef.IsNull)
                {
                    var start = user.Troops.Factory.GetOrderTotalStartTime(OrderRef.Get(user));
                    var leftTime = user.Troops.Factory.GetOrderTotalTimeLeft(OrderRef.Get(user));

                    // The end time is normalized now plus the time left. For example, 12:00:00
                    // plus 90 seconds gives 12:01:30. It becomes null when the time left is
                    // unknown.
                    _constructionInfo.Set(start, leftTime != null ? user.Normalization.Time + leftTime.Value : (DateTime?)null);
                }
                else if (TroopsGroupId != null)
                {
                    _constructionInfo.Set(user, TroopsGroupId.Value);
                }
                else if (!UnitsRef.IsNull)
                {
                    _constructionInfo.Set(UnitsRef);
                }
                else if (!QuestStateRef.IsNull)
                {
                    var state = QuestStateRef.Get(user);

                    if (state.TimeStarted != null && state.TimeDeadline != null)
                    {
                        _constructionInfo.Set(state.TimeStarted, state.TimeDeadline.Value);
                    }
                }
                else if (!SkillRef.IsNull)
                {
                    var constructionInfo = SkillRef.Get(user).ConstructionInfo;
                    _constructionInfo.Set(constructionInfo);
                }

                return _constructionInfo;
            }

            /// <summary>
            /// Later checks overwrite earlier ones, so the priority here is the reverse of
            /// GetConstructionInfo. UnitsRef wins and yields null, then SkillRef, then
            /// QuestStateRef, then TroopsGroupId, then OrderRef, then SoRef.
            /// </summary>
            public BoostTypeId? GetBoostType(UserReadContext user)
            {
                if (_boostType != null) return _boostType;

                // Building objects boost as InstantBuilding; every other scene object boosts as
                // InstantTechnology.
                if (!SoRef.IsNull)
                    _boostType = SoRef.Get(user).Type.IsBuilding
                        ? BoostTypeId.InstantBuilding
                        : BoostTypeId.InstantTechnology;

                if (!OrderRef.IsNull)
                    _boostType = BoostTypeId.InstantTroopsOrder;

                if (TroopsGroupId != null)
                    _boostType = BoostTypeId.InstantTroopsQueue;

                if (!QuestStateRef.IsNull)
                    _boostType = BoostTypeId.DailyQuest;

                if (!SkillRef.IsNull)
                    _boostType = BoostTypeId.InstantSkill;

                if (!UnitsRef.IsNull)
                    _boostType = null;

                return _boostType;
            }

            /// <summary>
            /// After this call, the next GetConstructionInfo creates a fresh instance, so no stale
            /// timing carries over.
            /// </summary>
            public void ClearConstructionInfo()
            {
                _constructionInfo = null;
            }
        }

        public BoostContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-boost-header");
        }

        /// <summary>
        /// Set runs right away so the form is filled before any event arrives. Each filter below
        /// limits an event to the current target, so unrelated changes do not refresh the form.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);

            Set(user);

            Subscriber.Enable<Model.Gameplay.Troops.Troops>(user.Troops.OnTroopsChanged);

            Subscriber.Enable<TroopsOrder>(
                user.Troops.Factory.OnTroopsOrderChanged,
                o =>
                    {
                        var targetOrder = CurrentState.OrderRef.Get(user);
                        var boostType = CurrentState.GetBoostType(user);
                        // Because && binds tighter than ||, two cases match. The first is the same
                        // order id when boosting a single order. The second is any order whose
                        // unit type belongs to the boosted troops group when boosting a queue.
                        return
                            targetOrder != null && boostType == BoostTypeId.InstantTroopsOrder &&
                            boostType != null && o.Id == targetOrder.Id ||
                            CurrentState.TroopsGroupId != null && CurrentState.GetBoostType(user) == BoostTypeId.InstantTroopsQueue &&
                            StaticData.GetObjectType(o.TypeId).TroopsInfo.GroupId == CurrentState.TroopsGroupId;
                    });

            Subscriber.Enable<SceneObject>(
                user.Technologies.OnChanged,
                o =>
                {
                    var targetSo = CurrentState.GetSceneObject(user);
                    return targetSo != null && o == targetSo;
                });

            Subscriber.Enable<SceneObject>(
                user.Sector.OnBuildingFinished,
                o =>
                {
                    var targetSo = CurrentState.GetSceneObject(user);
                    return targetSo != null && o == targetSo;
                });

            Subscriber.Enable(user.BlackMarket.ItemsChanged);

            Subscriber.Enable<Skill>(
                user.Skills.OnChanged,
                o =>
                {
                    var targetSkill = CurrentState.GetSkill(user);
                    return targetSkill != null && o == targetSkill;
                });

            // The quest state is read once at subscription time. Later events match only by
            // equality with that captured object.
            var state = CurrentState.QuestStateRef.Get(user);
            Subscriber.Enable<QuestState>(
                user.Quests.QuestStateChanged,
                questState =>
                {
                    return state != null && questState == state;
                });
        }

        /// <summary>
        /// Set rebuilds the whole form: type flags, boost list, progress time, then price. It then
        /// marks the context dirty and returns itself for chaining. It is also called again when a
        /// boost item starts.
        /// </summary>
        public BoostContext Set(UserReadContext user)
        {
            var boostType = CurrentState.GetBoostType(user);

            IsOrder.Set(false);
            IsQueue.Set(false);
            FreeBoostComing.Set(false);

            if (boostType == BoostTypeId.InstantBuilding || boostType == BoostTypeId.InstantTechnology)
            {
                FreeBoostComing.Set(true);
            }
            else if (boostType == BoostTypeId.InstantTroopsOrder)
            {
                IsOrder.Set(true);
                var order = CurrentState.OrderRef.Get(user);
                var unitDesc = StaticData.GetObjectType(order.TypeId);
                // The unit type name comes from the static description of the order's TypeId.
                UnitTypeName.Set((string)unitDesc.Name);
            }
            else if (boostType == BoostTypeId.InstantTroopsQueue)
            {
                IsQueue.Set(true);
            }

            FillBoostList(user, boostType);

            SetProgressTime(user);

            SetBoostData(user);
            MarkAsDirty();

            return this;
        }

        /// <summary>
        /// FillBoostList returns early and keeps the previous list when BoughtItems is null. It
        /// keeps only items the user owns (count above 0) that carry BoostData. Each item state
        /// copies every target reference so the item can apply itself to the same target.
        /// </summary>
        private void FillBoostList(UserReadContext user, BoostTypeId? boostType)
        {
            var boughtItems = user.BlackMarket.BoughtItems;
            if (boughtItems == null) return;

            var boosts = new List<BoostItemContext>();
            var items = StaticData.Current.BlackMarketData.Items.Select(itemType =>
                new {Type = itemType, Count = user.BlackMarket.GetItemsCount(itemType.Id)}).Where(o => o.Count > 0);
            foreach (var itemDescr in items)
            {
                if (itemDescr.Type.BoostData == null) continue;

                var context = new BoostItemContext();
                var state = new BoostItemContext.State
                            {
                                Item = itemDescr.Type,
                                Count = itemDescr.Count,
                                SoRef = CurrentState.SoRef,
                                OrderRef = CurrentState.OrderRef,
                                BoostTypeId = boostType,
                                QuestStateRef = CurrentState.QuestStateRef,
                                TroopsGroupId = CurrentState.TroopsGroupId,
                                Units = CurrentState.UnitsRef,
                                SkillRef = CurrentState.SkillRef
                            };

                // Starting an item hides the button and, if the app is still active, rebuilds this
                // context from a fresh user read so counts and price update.
                state.OnStart.Subscribe(() =>
                {
                    HideButton.Set(true);

                    if (!AppModel.IsActive) return;

                    using (var u = AppModel.ReadUser())
                    {
                        Set(u);
                    }
                });

                state.OnFinish.Subscribe(() =>
                {
                    HideButton.Set(false);
                });

                context.Set(state);
                boosts.Add(context);
            }

            // Ascending sort puts the weakest acceleration first.
            boosts.Sort((context, itemContext) => context.AccelerationSeconds.CompareTo(itemContext.AccelerationSeconds));

            Boosts.Set(boosts);
        }

        /// <summary>
        /// Refresh requires an active app model and throws otherwise. CheckProgress may close the
        /// form before the progress bars are reset.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!AppModel.IsActive)
            {
                throw new InvalidOperationException("Cannot init BoostContext without StaticData");
            }

            CheckEmptyState();
            CheckProgress(user);
        }

        /// <summary>
        /// CheckProgress leaves the form when the target is no longer running. Building and
        /// technology close the form; the other types go back to the previous form. In both cases
        /// it returns before ResetProgress. A null type (units) goes straight to ResetProgress, and
        /// an enum value not listed throws.
        /// </summary>
        private void CheckProgress(UserReadContext user)
        {
            var type = CurrentState.GetBoostType(user);
            var so = CurrentState.SoRef.Get(user);
            var order = CurrentState.OrderRef.Get(user);

            if (type != null)
            {
                switch (type.Value)
                {
                    case BoostTypeId.InstantBuilding:
                        // The scene object is found by reference comparison against the buildings
                        // currently under construction.
                        if (user.Sector.GetBuildingInConstructionProgress(true).All(o => o != so))
                        {
                            AppViewModel.Forms.Close();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTechnology:
                        if (!so.InProgress)
                        {
                            AppViewModel.Forms.Close();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTroopsOrder:
                        if (user.Troops.Factory.GetOrdersInProgress().All(troopsOrder => troopsOrder != order))
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        // A queue state without a TroopsGroupId is not checked.
                        if (CurrentState.TroopsGroupId != null)
                        {
                            var orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId.Value);
                            if (orders.Length == 0)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }
                        }
                        break;
                    case BoostTypeId.DailyQuest:
                        var state = CurrentState.QuestStateRef.Get(user);
                        if (state.StateId == QuestStateId.Completed)
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantSkill:
                        var skill = CurrentState.SkillRef.Get(user);
                        if (!skill.ConstructionInfo.IsInProgress)
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            ResetProgress(user);
        }

        /// <summary>
        /// On normalization ticks, only the times and price are refreshed; progress bars are reset
        /// only by Refresh.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetProgressTime(user);
            
            SetBoostData(user);
        }

        /// <summary>
        /// SetProgressTime: for a queue, only the total training time is set, and ShowDuration and
        /// DevelopTime are left as they were. Every other known type, and the null units case,
        /// falls through to the time-left display below.
        /// </summary>
        public void SetProgressTime(UserReadContext user)
        {
            var boostTypeId = CurrentState.GetBoostType(user);

            if (boostTypeId != null)
            {
                switch (boostTypeId)
                {
                    case BoostTypeId.InstantBuilding:
                    case BoostTypeId.InstantTechnology:
                    case BoostTypeId.InstantTroopsOrder:
                    case BoostTypeId.DailyQuest:
                    case BoostTypeId.InstantSkill:
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        var total = CurrentState.GetConstructionInfo(user).GetTotalQeueueTime(user);
                        TotalTrainingTime.Set(DateFormatHelper.GetDateTimeString(total, DateFormatModes.Full, true));
                        return;
                    default:
                        return;
                }
            }

            var ci = CurrentState.GetConstructionInfo(user);
            var leftTime = ci.GetLeftTime(user);

            // The duration is shown only with at least one whole second left. For example, 0.4 s
            // left sets ShowDuration to false.
            if (leftTime != null && leftTime.Value.TotalSeconds >= 1.0)
            {
                ShowDuration.Set(true);

                var time = ci.GetLeftTime(user);
                if (time != null)
                {
                    DevelopTime.Set(DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.Short));
                }
            }
            else
            {
                ShowDuration.Set(false);
            }
        }

        /// <summary>
        /// The cached construction info is cleared first so the values below are recomputed from
        /// the current model. Quest timing takes precedence, then units, then the generic
        /// construction info.
        /// </summary>
        private void ResetProgress(UserReadContext user)
        {
            CurrentState.ClearConstructionInfo();

            var boostType = CurrentState.GetBoostType(user);

            if (boostType != null)
            {
                if (boostType == BoostTypeId.InstantTroopsOrder)
                {
                    var order = CurrentState.OrderRef.Get(user);

                    var total = order.TotalCount;
                    var pending = order.PendingCount;

                    // For example, an order of 10 with 4 pending shows "(6/10)".
                    UnitsCount.Set(string.Format("({0}/{1})", total - pending, total));
                }
            }

            if (!CurrentState.QuestStateRef.IsNull)
            {
                var state = CurrentState.QuestStateRef.Get(user);

                // just to be safe
                if (state.TimeDeadline == null || state.TimeStarted == null) return;

                var totalLeftTime = (state.TimeDeadline.Value - user.Normalization.Time);
                var spentTime = (state.TimeStarted.Value - user.Normalization.Time);

                // spentTime is start minus now, so it is negative while running, hence Abs. For
                // example, start 10:00, deadline 11:00, now 10:15 gives 900 / 3600 = 0.25 and
                // LeftTime 2700 s.
                var startProgress = Math.Abs(spentTime.TotalSeconds) / (state.TimeDeadline.Value - state.TimeStarted.Value).TotalSeconds;

                StartValue.Set((float)startProgress);
                LeftTime.Set((float)totalLeftTime.TotalSeconds);

                return;
            }

            if (!CurrentState.UnitsRef.IsNull)
            {
                var units = CurrentState.UnitsRef.Get(user);
                if (units.Progress == null || units.LeftTime == null) return;

                // Unit progress is a percentage, so 40 becomes 0.4.
                var startProgress = units.Progress.Value/100f;

                StartValue.Set(startProgress);
                LeftTime.Set((float) units.LeftTime.Value.TotalSeconds);
                
                return;
            }

            var ci = CurrentState.GetConstructionInfo(user);
            var progress = ci.GetProgress(user);

            if (ci.GetLeftTime(user) != null && progress != null)
            {
                StartValue.Set(progress.Value/100f);

                if (ci.GetLeftTime(user) == null)
                {
                    return;
                }

                var time = ci.GetLeftTime(user);
                if (time != null)
                {
                    LeftTime.Set((float)time.Value.TotalSeconds);
                }
            }
            else
            {
                // Without both progress and time left, the bar starts at zero with infinite time
                // left.
                StartValue.Set(0f);
                LeftTime.Set(Single.PositiveInfinity);
            }
        }

        /// <summary>
        /// SetBoostData resets the price to zero, then prices the target by type. When the target
        /// has already finished, it goes back to the previous form and returns before the display
        /// properties are updated.
        /// </summary>
        private void SetBoostData(UserReadContext user)
        {
            _boostCost = Model.Gameplay.Common.Resources.Zero;

            var boostType = CurrentState.GetBoostType(user);

            if (boostType != null)
            {
                switch (boostType)
                {
                    case BoostTypeId.InstantBuilding:
                    case BoostTypeId.InstantTechnology:
                        _boostCost = user.Shop.GetInstantObjectBoostPrice(CurrentState.GetSceneObject(user));
                        if (!CurrentState.SoRef.Get(user).InProgress)
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTroopsOrder:
                        _boostCost = user.Shop.GetInstantTroopsOrderPrice(CurrentState.GetTroopsOrder(user));
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        if (CurrentState.TroopsGroupId != null)
                        {
                            var orders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId.Value);

                            if (orders == null || orders.Length == 0)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }

                            _boostCost = user.Shop.GetInstantTroopsQueuePrice(orders);
                        }
                        break;
                    case BoostTypeId.DailyQuest:
                        var questState = CurrentState.QuestStateRef.Get(user);
                        _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, questState.QuestId);
                        break;
                    case BoostTypeId.InstantSkill:
                        var skill = CurrentState.SkillRef.Get(user);
                        if (!skill.ConstructionInfo.IsInProgress)
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId);
                        break;
                }
            }
            else
            {
                // A null type is the units case. Units whose progress has reached 100 are done, so
                // the form goes back.
                var units = CurrentState.UnitsRef.Get(user);

                var progress = units.Progress;
                if (progress == 100)
                {
                    AppViewModel.Forms.OpenPrevious();
                    return;
                }

                _boostCost = user.Shop.GetInstantUnitReturnPrice(units);
            }

            // The gold amount is cast to long, dropping any fraction.
            BoostCost.Set((long)_boostCost.GoldMoney);
            if (boostType != BoostTypeId.DailyQuest)
            {
                // A free boost makes the "free boost coming" hint redundant, so that hint is
                // cleared.
                FreeBoost.Set(Math.Abs(_boostCost.GoldMoney) < 0.01);
                if (FreeBoost)
                {
                    FreeBoostComing.Set(false);
                }
            }
            else
            {
                FreeBoost.Set(false);
                FreeBoostComing.Set(false);
            }

            FreeBoostLeftTime.Set(DateFormatHelper.GetDateTimeString(GetBoostLeftTime(user, CurrentState.GetConstructionInfo(user)), DateFormatModes.Full));
        }

        public TimeSpan GetBoostLeftTime(UserReadContext user, ConstructionViewModelInfo ci)
        {
            var leftTime = ci.GetLeftTime(user);

            if (leftTime == null) return TimeSpan.Zero;

            // For example, 20 minutes left gives 14 min 54 s. Under 5.1 minutes the result is
            // negative, such as 3 minutes giving −2 min 6 s. No known time gives zero.
            var time = leftTime.Value - TimeSpan.FromMinutes(5.1);

            return time;
        }

        /// <summary>
        /// OnBoost stops when the app is inactive or no price has been computed, or when
        /// MiniBankHelper.CheckAndOpen returns false. A free boost runs at once; otherwise a
        /// confirmation popup calls IfEnough on OK.
        /// </summary>
        public void OnBoost()
        {
            if (!AppModel.IsActive || _boostCost == null) return;

            if (!MiniBankHelper.CheckAndOpen(_boostCost))
            {
                return;
            }

            if (FreeBoost)
            {
                IfEnough();
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
                {
                    Resources = _boostCost,
                    OnOkClick = IfEnough
                });
            }
        }

        /// <summary>
        /// Opens the black market on its construction tab so the user can buy boost items.
        /// </summary>
        public void OnBuyBoosts()
        {
            AppViewModel.Forms.Open(FormType.BlackMarketForm,
                new BlackMarketContext.State
                {
                    ItemsState = new BlackMarketItemsContext.State
                    {
                        TabToOpen = BlackMarketItemsContext.Tab.Contruction
                    }
                });
        }

        private void IfEnough()
        {
            // The type and order id are read inside a short user-read scope, and the commands run
            // after that scope is disposed. orderId stays 0 unless the type is InstantTroopsOrder.
            BoostTypeId? boostType = null;
            long orderId = 0;

            using (var user = AppModel.ReadUser())
            {
                var type = CurrentState.GetBoostType(user);
                if (type != null)
                {
                    boostType = type.Value;
                }

                if (boostType == BoostTypeId.InstantTroopsOrder)
                {
                    orderId = CurrentState.GetTroopsOrder(user).Id;
                }
            }

            if (boostType != null)
            {
                switch (boostType)
                {
                    case BoostTypeId.InstantBuilding:
                    case BoostTypeId.InstantTechnology:
                        new Model.Gameplay.Shop.Commands.BuyBoostCmd(boostType.Value, CurrentState.SoRef)
                            .IfStarting(cmd => HideButton.Set(true))
                            .IfFinished(cmd => HideButton.Set(false))
                            .Execute();
                        break;
                    case BoostTypeId.InstantTroopsOrder:
                        new Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantTroopsOrder, orderId)
                            .IfStarting(cmd => HideButton.Set(true))
                            .IfFinished(cmd => HideButton.Set(false))
                            .Execute();
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        if (CurrentState.TroopsGroupId != null)
                        {
                            // The troops group id is passed to the command as an int.
                            new Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantTroopsQueue, (int) CurrentState.TroopsGroupId.Value)
                                .IfStarting(cmd => HideButton.Set(true))
                                .IfFinished(cmd => HideButton.Set(false))
                                .Execute();
                        }
                        break;
                    case BoostTypeId.DailyQuest:
                        new Model.Gameplay.Shop.Commands.BuyBoostCmd(boostType.Value, CurrentState.QuestStateRef)
                            .IfStarting(cmd => HideButton.Set(true))
                            .IfFinished(cmd => HideButton.Set(false))
                            .Execute();
                        break;
                    case BoostTypeId.InstantSkill:
                        // Unlike the other branches, the skill command is executed without
                        // toggling HideButton.
                        new Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantSkill, CurrentState.SkillRef).Execute();
                        break;
                }
            }
            else if (!CurrentState.UnitsRef.IsNull)
            {
                // When there is no boost type but a units reference exists, the units are returned
                // instantly.
                new UnitReturnInstantlyCmd(CurrentState.UnitsRef)
                    .IfStarting(cmd => HideButton.Set(true))
                    .IfFinished(cmd => HideButton.Set(false))
                    .Execute();
            }
        }
    }
}
