/*
 * Runs the boost form: it works out what is being sped up, shows its progress and price, and
 * starts the paid, free or item-based boost. The target can be a scene object, a troop order, a
 * troop group queue, moving units, a quest, a skill or a dragon ability, and State derives a
 * BoostTypeId from whichever reference is set. Subscribe calls Set once, which fills the flags,
 * the list of owned boost items, the remaining times and the cost, and then enables refreshes on
 * model events filtered to that target. Refresh closes the form or returns to the previous one
 * when the target is no longer in progress, and otherwise redraws the progress values. OnBoost
 * runs the matching buy command directly when the price is free, or passes it through
 * MiniBankHelper as the purchase callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Forms.Boost;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;
using BuyBoostCmd = Assets.Model.Base.Gameplay.Shop.Commands.BuyBoostCmd;

namespace Assets.ViewModel.Base.Forms.Boost
{
    /// <summary>
    /// Form context keyed by a nested State that holds exactly what is boosted; the private fields
    /// at the end hold the unit movement direction captured in Set, the last computed price and
    /// whether the unit was moving forward at the last price update.
    /// </summary>
    public class BoostContext : Assets.ViewModel.Common.Contextes.FormContext<BoostContext.State>
    {
        /// <summary>
        /// Fraction of the progress bar already done, 0 to 1, set in ResetProgress from quest
        /// timing, unit Progress/100 or construction progress/100, and 0 when nothing is known.
        /// </summary>
        public readonly FloatProperty StartValue = new FloatProperty();
        /// <summary>
        /// Remaining seconds for the bar; it is set to PositiveInfinity when construction info
        /// lacks progress or left time.
        /// </summary>
        public readonly FloatProperty LeftTime = new FloatProperty();
        /// <summary>
        /// Short-format remaining time, updated only while at least one second is left.
        /// </summary>
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly BoolProperty ShowDuration = new BoolProperty();
        /// <summary>
        /// Formatted result of GetBoostLeftTime, the time until the free boost window.
        /// </summary>
        public readonly StringProperty FreeBoostLeftTime = new StringProperty();
        /// <summary>
        /// Gold part of the current price as text; any fraction is cut off by the cast to long.
        /// </summary>
        public readonly StringProperty BoostCost = new StringProperty();
        /// <summary>
        /// True when the gold price is under 0.01; always false for daily quests.
        /// </summary>
        public readonly BoolProperty FreeBoost = new BoolProperty();
        /// <summary>
        /// Controls the boost button; it is set from command callbacks, item callbacks and the
        /// forward-moving unit state.
        /// </summary>
        public readonly BoolProperty HideButton = new BoolProperty();
        /// <summary>
        /// Filled only for troop queue boosts, in full date format.
        /// </summary>
        public readonly StringProperty TotalTrainingTime = new StringProperty();
        public readonly StringProperty UnitTypeName = new StringProperty();
        /// <summary>
        /// Progress text "(done/total)" for a single troop order.
        /// </summary>
        public readonly StringProperty UnitsCount = new StringProperty();
        public readonly BoolProperty IsQueue = new BoolProperty();
        public readonly BoolProperty IsOrder = new BoolProperty();
        /// <summary>
        /// Set for building, technology and inventory boosts, then cleared by SetBoostData once the
        /// boost is already free or is a daily quest.
        /// </summary>
        public readonly BoolProperty FreeBoostComing = new BoolProperty();

        /// <summary>
        /// One entry per owned boost item that fits the target, sorted ascending by seconds or by
        /// coefficient.
        /// </summary>
        public readonly Collection<BoostItemContext> Boosts = new Collection<BoostItemContext>();

        public BoostContext() { }

        /// <summary>
        /// Only the localized title is set here; all data comes from Set in Subscribe.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-boost-header");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);

            // Computes everything once before the event subscriptions below are added.
            Set(user);

            // Every troop change refreshes, with no filter.
            Subscriber.Enable(user.Troops.OnTroopsChanged);
            // A troop order event passes when it is the exact order being boosted, or, for a queue
            // boost, when the order's object type belongs to the boosted troop group.
            Subscriber.Enable<TroopsOrder>(user.Troops.Factory.OnTroopsOrderChanged, o =>
            {
                var order = CurrentState.OrderRef.Get(user);
                if ((order != null)
                    && (CurrentState.GetBoostType(user) == BoostTypeId.InstantTroopsOrder)
                    && (o.Id == order.Id))
                {
                    return true;
                }

                return (CurrentState.TroopsGroupId != null)
                    && (CurrentState.GetBoostType(user) == BoostTypeId.InstantTroopsQueue)
                    && (StaticData.GetObjectType(o.TypeId).TroopsInfo.GroupId == CurrentState.TroopsGroupId);
            });

            // Passes only for the boosted scene object; other technologies are ignored.
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged, o =>
            {
                var so = CurrentState.GetSceneObject(user);

                return (so != null)
                    && (o == so);
            });

            // Same target filter as technologies, for finished buildings.
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingFinished, o =>
            {
                var so = CurrentState.GetSceneObject(user);

                return (so != null) 
                    && (o == so);
            });

            // Black market and inventory changes are unfiltered, so the owned boost items and
            // inventory targets stay current.
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
            Subscriber.Enable<Skill>(user.Skills.OnChanged, o =>
            {
                var skill = CurrentState.GetSkill(user);
                return (skill != null)
                    && (o == skill);
            });

            // Dragon events are subscribed only when the target is an ability.
            if (!CurrentState.AbilityRef.IsNull)
            {
                Subscriber.Enable(user.Dragon.OnChanged);
            }
            
            // The quest state is read once here; later events pass only when they are this same
            // instance.
            var questState = CurrentState.QuestStateRef.Get(user);
            Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, state => 
                (questState != null) && (state == questState));
        }

        /// <summary>
        /// Rebuilds all displayed data for the current state and returns this; it also runs again
        /// after any boost item starts.
        /// </summary>
        public BoostContext Set(UserReadContext user)
        {
            var boostType = CurrentState.GetBoostType(user);

            // Captures the unit movement direction: Back only when moving back and not forward,
            // Forvard only for the reverse. If both or neither are set, the field keeps its
            // previous value, None by default.
            if (!CurrentState.UnitsRef.IsNull)
            {
                var unit = CurrentState.UnitsRef.Get(user);
                if ((unit.StateMovingBack != null) && (unit.StateMovingForward == null))
                    _movingTroopsStateOnInit = MovingTroopsState.Back;
                else if ((unit.StateMovingBack == null) && (unit.StateMovingForward != null))
                    _movingTroopsStateOnInit = MovingTroopsState.Forvard;
            }

            // Resets the type flags so a second Set does not leave stale ones.
            IsOrder.Set(false);
            IsQueue.Set(false);
            FreeBoostComing.Set(false);

            if ((boostType == BoostTypeId.InstantBuilding)
                || (boostType == BoostTypeId.InstantTechnology)
                || (boostType == BoostTypeId.InstantInventoryItem))
            {
                FreeBoostComing.Set(true);
            }
            else if (boostType == BoostTypeId.InstantTroopsOrder)
            {
                IsOrder.Set(true);
                // Shows the object type name of the order being trained.
                var troopsOrder = CurrentState.OrderRef.Get(user);
                var sot = StaticData.GetObjectType(troopsOrder.TypeId);
                UnitTypeName.Set(sot.Name);
            }
            else if (boostType == BoostTypeId.InstantTroopsQueue)
            {
                IsQueue.Set(true);
            }

            // The list is built first, then the times, then the price, and only then is the form
            // marked dirty.
            FillBoostList(user, boostType);
            SetProgressTime(user);
            SetBoostData(user);
            MarkAsDirty();
            return this;
        }

        /// <summary>
        /// Wraps each owned send-troops or construction item in a BoostItemContext. When
        /// BoughtItems is null it returns early and leaves the previous Boosts list untouched.
        /// </summary>
        private void FillBoostList(UserReadContext user, BoostTypeId? boostType)
        {
            var boughtItems = user.BlackMarket.BoughtItems;
            if (boughtItems == null)
            {
                return;
            }

            var items = new List<BoostItemContext>();
            var cachedBoostItems = BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)
                .Concat(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.OwnItemsOnly));

            foreach (var item in cachedBoostItems)
            {
                var boostData = item.Item.BoostData;
                // Skips zero-count items. Skips fixed-seconds items (TimeSeconds > 0) when the
                // units move forward, and coefficient items when they do not; this includes every
                // non-unit target, where the flag stays false. Example: a forward unit drops a
                // 300-second item but keeps a coefficient 0.5 item that has 0 seconds.
                if (((CurrentState.MovingTroopsForvardFlag == true)
                        && (boostData.TimeSeconds > 0)
                        || ((CurrentState.MovingTroopsForvardFlag == false)
                            && (boostData.SpeedUpCoeficient > 0)))
                    || (item.Count == 0))
                {
                    continue;
                }

                var context = new BoostItemContext();

                // Each item gets every target reference so it can build its own command;
                // IsTroopsGoingBack comes from the direction captured in Set.
                var state = new BoostItemContext.State
                {
                    Item = item.Item,
                    Count = item.Count,
                    SoRef = CurrentState.SoRef,
                    OrderRef = CurrentState.OrderRef,
                    BoostTypeId = boostType,
                    QuestStateRef = CurrentState.QuestStateRef,
                    TroopsGroupId = CurrentState.TroopsGroupId,
                    Units = CurrentState.UnitsRef,
                    SkillRef = CurrentState.SkillRef,
                    AbilityRef = CurrentState.AbilityRef,
                    IsTroopsGoingBack = _movingTroopsStateOnInit == MovingTroopsState.Back,
                    IdToUse = item.ItemId
                };

                // When an item's boost starts, the button is hidden and, if the app is active, Set
                // reruns on a fresh read so the list, times and price reflect the used item.
                state.OnStart.Subscribe(() =>
                    {
                        HideButton.Set(true);
                        if (!AppModel.IsActive)
                        {
                            return;
                        }

                        using (var u = AppModel.ReadUser())
                        {
                            Set(u);
                        }
                    });

                // On finish the button stays hidden for forward-moving units and is shown
                // otherwise.
                state.OnFinish.Subscribe(() =>
                    {
                        HideButton.Set(_unitStateForvard);
                    });

                context.Set(state);
                items.Add(context);

            }

            // Sorts ascending by seconds when there is a boost type or the units were moving back,
            // and by coefficient otherwise. Example: items of 3600, 60 and 300 seconds end up
            // ordered 60, 300, 3600.
            if (boostType != null || _movingTroopsStateOnInit == MovingTroopsState.Back)
            {
                items.Sort((context, itemContext) => context.AccelerationSeconds.CompareTo(itemContext.AccelerationSeconds));
            }
            else
            {
                items.Sort((context, itemContext) => context.AccelerationCoefficient.CompareTo(itemContext.AccelerationCoefficient));
            }

            Boosts.Set(items);
        }

        /// <summary>
        /// Throws when the app model is inactive; otherwise it checks the base empty state and the
        /// target's progress, then reapplies the button state from the last price update.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (!AppModel.IsActive)
            {
                throw new InvalidOperationException("Cannot init BoostContext without StaticData");
            }
            CheckEmptyState();
            CheckProgress(user);
            HideButton.Set(_unitStateForvard);
        }

        /// <summary>
        /// Leaves the form when the target has finished; building and technology boosts close the
        /// form, while the other types return to the previous form. Only a target still in progress
        /// reaches ResetProgress.
        /// </summary>
        private void CheckProgress(UserReadContext user)
        {
            var boostType = CurrentState.GetBoostType(user);
            var so = CurrentState.SoRef.Get(user);
            var order = CurrentState.OrderRef.Get(user);
        
            if (boostType != null)
            {
                switch (boostType)
                {
                    case BoostTypeId.InstantBuilding:
                        // The building must still be among those under construction; the
                        // comparison is by reference.
                        if (user.Sector.GetBuildingInConstructionProgress(true).All(o => o != so))
                        {
                            AppViewModel.Forms.Close();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTechnology:
                        // A technology stays open only while its InProgress flag is set.
                        if (!so.InProgress)
                        {
                            AppViewModel.Forms.Close();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantInventoryItem:
                        if (user.Inventory.Items.All(o => o != so))
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTroopsOrder:
                         // The order must still be, by reference, one of the orders in progress.
                         if (user.Troops.Factory.GetOrdersInProgress().All(troopsOrder => troopsOrder != order))
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        // Checked only when a group id is set; an empty order list for the group
                        // returns to the previous form.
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
                        var questState = CurrentState.QuestStateRef.Get(user);
                            if (questState.StateId == Assets.Model.Gameplay.Quests.Data.QuestStateId.Completed)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }
                        break;
                    case BoostTypeId.InstantSkill:
                        var skillToBoost = CurrentState.SkillRef.Get(user);
                            if (!skillToBoost.ConstructionInfo.IsInProgress)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }
                        break;
                    case BoostTypeId.InstantDragonAbility:
                        var abilityToBoost = CurrentState.AbilityRef.Get(user);
                        if (!abilityToBoost.ConstructionInfo.IsInProgress)
                        {
                            AppViewModel.Forms.OpenPrevious();
                            return;
                        }
                        break;
                    // Any BoostTypeId value not listed above throws.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (!CurrentState.UnitsRef.IsNull)
            {
                var units = CurrentState.UnitsRef.Get(user);
                // Units leave only if they were captured as moving back and have stopped;
                // forward-moving units never close the form here.
                if (_movingTroopsStateOnInit == MovingTroopsState.Back && units.StateMovingBack == null)
                {
                    AppViewModel.Forms.Close();
                    return;
                }
            }

            ResetProgress(user);
        }

        /// <summary>
        /// Called for normalization updates; it refreshes times and price but not the progress bar
        /// values.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetProgressTime(user);
            SetBoostData(user);
        }

        /// <summary>
        /// For queue boosts it sets only the full total training time and returns. The other known
        /// types and units, which have no boost type, fall through to the short countdown; an
        /// unlisted type returns without changes.
        /// </summary>
        public void SetProgressTime(UserReadContext user)
        {
            var boostType = CurrentState.GetBoostType(user);

            if (boostType != null)
            {
                switch (boostType)
                {
                    case BoostTypeId.InstantBuilding:
                    case BoostTypeId.InstantTechnology:
                    case BoostTypeId.InstantTroopsOrder:
                    case BoostTypeId.DailyQuest:
                    case BoostTypeId.InstantSkill:
                    case BoostTypeId.InstantInventoryItem:
                    case BoostTypeId.InstantDragonAbility:
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        // The queue total is shown in full, unlike the short countdown below.
                        var timeSpan = CurrentState.GetConstructionInfo(user).GetTotalQeueueTime(user);
                        TotalTrainingTime.Set(FormatHelper.GetDateTimeString(timeSpan,
                            DateFormatModes.Full));
                        return;
                    default:
                        return;
                }
            }

            var ci = CurrentState.GetConstructionInfo(user);
            var leftTimeForDevelop = ci.GetLeftTime(user);
            // The duration is shown only with at least one whole second left; 0.4 seconds hides
            // it.
            if ((leftTimeForDevelop != null) && ci.GetLeftTime(user).Value.TotalSeconds >= 1)
            {
                ShowDuration.Set(true);

                if (ci.GetLeftTime(user) is TimeSpan)
                {
                    DevelopTime.Set(FormatHelper.GetDateTimeString(ci.GetLeftTime(user).Value, DateFormatModes.Short));
                }
            }
            else
            {
                ShowDuration.Set(false);
            }
        }

        /// <summary>
        /// Drops the cached construction info so GetConstructionInfo builds a new object, then sets
        /// the bar values for the target kind.
        /// </summary>
        void ResetProgress(UserReadContext user)
        {
            CurrentState.ClearConstructionInfo();

            var boostType = CurrentState.GetBoostType(user);

            if (boostType != null)
            {
                if (boostType == BoostTypeId.InstantTroopsOrder)
                {
                    var troopsOrder = CurrentState.OrderRef.Get(user);
                    var totalCount = troopsOrder.TotalCount;
                    var pendingCount = troopsOrder.PendingCount;
                    // Example: an order with TotalCount 10 and PendingCount 4 shows "(6/10)".
                    UnitsCount.Set(string.Format("({0}/{1})", totalCount - pendingCount, totalCount));
                }
            }

            if (!CurrentState.QuestStateRef.IsNull)
            {
                var state = CurrentState.QuestStateRef.Get(user);
                if (state.TimeDeadline == null || state.TimeStarted == null)
                {
                    return;
                }

                // Example: deadline 3600 s after start, now 900 s in: 2700 s left out of 3600 s
                // gives a start value of 1 - 0.75 = 0.25.
                var normalizedLeftTime = (state.TimeDeadline.Value - user.Normalization.Time).TotalSeconds;
                var fullTimeForQuest = (state.TimeDeadline.Value - state.TimeStarted.Value).TotalSeconds;
                double l = 1.0d - normalizedLeftTime / fullTimeForQuest; 
                StartValue.Set((float)l);
                LeftTime.Set((float)normalizedLeftTime);
            }
            else if (!CurrentState.UnitsRef.IsNull)
            { 
                var units = CurrentState.UnitsRef.Get(user);
                if (units.Progress == null || units.LeftTime == null)
                {
                    return;   
                }
                // Unit Progress is a percentage; 40 becomes 0.4.
                var v = units.Progress.Value / 100f;
                StartValue.Set(v);
                LeftTime.Set((float)units.LeftTime.Value.TotalSeconds);
            }
            else
            {
                // Covers scene objects, orders, queues, skills and abilities through the shared
                // construction info.
                var ci = CurrentState.GetConstructionInfo(user);
                var p = ci.GetProgress(user);
                if ((ci.GetLeftTime(user) != null) && (p != null))
                {
                    StartValue.Set(p.Value / 100f);
                    if (ci.GetLeftTime(user) == null)
                    {
                        return;
                    }

                    var leftTime = ci.GetLeftTime(user);
                    if (leftTime != null)
                    {
                        LeftTime.Set((float)leftTime.Value.TotalSeconds);
                    }
                }
                else
                {
                    // Without progress or left time the bar starts empty with no end.
                    StartValue.Set(0);
                    LeftTime.Set(float.PositiveInfinity);
                }
            }
        }

        /// <summary>
        /// Computes the price for the target kind, returning to the previous form when the target
        /// has stopped, then publishes the price, the free flags and the time until the free boost.
        /// </summary>
        private void SetBoostData(UserReadContext user)
        {
            // The price starts empty, so a path that sets no price leaves a zero price.
            _boostCost = new Resources();

            var boostType = CurrentState.GetBoostType(user);

            if (boostType != null)
            {
                if (boostType != null)
                {
                    switch (boostType.Value)
                    {
                        case BoostTypeId.InstantBuilding:
                        case BoostTypeId.InstantTechnology:
                        case BoostTypeId.InstantInventoryItem:
                            // The price is read before the in-progress check; leaving the form
                            // returns before BoostCost is updated.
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
                                var troopsOrders = user.Troops.Factory.GetOrders(CurrentState.TroopsGroupId.Value);
                                if (troopsOrders == null || troopsOrders.Length == 0)
                                {
                                    AppViewModel.Forms.OpenPrevious();
                                    return;
                                }
                                _boostCost = user.Shop.GetInstantTroopsQueuePrice(troopsOrders);
                            }
                            break;
                        case BoostTypeId.DailyQuest:
                            var questState = CurrentState.QuestStateRef.Get(user);
                            _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, questState.QuestId);
                            break;
                        case BoostTypeId.InstantSkill:
                            var skillToBoost = CurrentState.SkillRef.Get(user);
                            if (!skillToBoost.ConstructionInfo.IsInProgress)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }
                            _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skillToBoost.TypeId);
                            break;
                        case BoostTypeId.InstantDragonAbility:
                            var abilityToBoost = CurrentState.AbilityRef.Get(user);
                            if (!abilityToBoost.ConstructionInfo.IsInProgress)
                            {
                                AppViewModel.Forms.OpenPrevious();
                                return;
                            }
                            _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantDragonAbility, abilityToBoost.TypeId);
                            break;
                    }
                }
            }
            else
            {
                var units = CurrentState.UnitsRef.Get(user);
                // Progress 100 means the units are done, so the form returns to the previous one.
                if (units.Progress == 100)
                {
                    AppViewModel.Forms.OpenPrevious();
                    return;
                }

                if (units.StateMovingBack != null)
                {
                    // Only returning units have a price; a forward-moving unit gets a zero price,
                    // which then also makes FreeBoost true, and the button is hidden.
                    _boostCost = user.Shop.GetInstantUnitReturnPrice(units);
                    _unitStateForvard = false;
                }
                else if (units.StateMovingForward != null)
                {
                    _boostCost = new Resources();
                    _unitStateForvard = true;
                    HideButton.Set(true);
                }
            }

            BoostCost.Set((long)_boostCost.GoldMoney);

            if (CurrentState.GetBoostType(user) != BoostTypeId.DailyQuest)
            {
                // Example: a gold price of 0.004 counts as free, and a free boost clears
                // FreeBoostComing.
                FreeBoost.Set(Math.Abs(_boostCost.GoldMoney) < 0.01);
                if (FreeBoost)
                {
                    FreeBoostComing.Set(false);
                }
            }
            else
            {
                // Daily quest boosts are never shown as free or as becoming free.
                FreeBoost.Set(false);
                FreeBoostComing.Set(false);
            }

            FreeBoostLeftTime.Set(
                    FormatHelper.GetDateTimeString(
                    GetBoostLeftTime(user, CurrentState.GetConstructionInfo(user)),
                    DateFormatModes.Full));
        }

        /// <summary>
        /// Returns the left time minus ShopWrapperReadOnly.FreeBoostMinutes, or zero when the left
        /// time is unknown. Example: with 12 minutes left and FreeBoostMinutes equal to F, the
        /// result is 12 - F minutes, which is negative once fewer than F minutes remain.
        /// </summary>
        public TimeSpan GetBoostLeftTime(UserReadContext user, ConstructionViewModelInfo ci)
        {
            var leftTime = ci.GetLeftTime(user);
            if (leftTime == null)
            {
                return TimeSpan.Zero;
            }

            var time = leftTime.Value - TimeSpan.FromMinutes(ShopWrapperReadOnly.FreeBoostMinutes);
            return time;
        }

        public void OnBoost()
        {
            // _boostCost is null until SetBoostData has run once, so an early press does nothing.
            if (!AppModel.IsActive || _boostCost == null)
            {
                return;
            }

            if (FreeBoost)
            {
                ExecuteBoostCmd();
            }
            else
            {
                // A paid boost goes through MiniBankHelper with the price; ExecuteBoostCmd is the
                // callback on confirmation.
                var @params = new MiniBankHelper.Params
                {
                    Price = _boostCost,
                    OnOkCallback = ExecuteBoostCmd
                };
                MiniBankHelper.ValidatePurchase(@params);
            }
        }

        public void OnBuyBoosts()
        {
            // Opens the black market on its Boosts category.
            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Boosts));
        }

        /// <summary>
        /// Reads the boost type in its own read scope, which is disposed before the command runs,
        /// then builds and runs the matching buy command or the unit return command.
        /// </summary>
        void ExecuteBoostCmd()
        {
            BoostTypeId? boostType;
            using (var user = AppModel.ReadUser())
            {
                boostType = CurrentState.GetBoostType(user);
            }

            if (boostType != null)
            {
                BuyBoostCmd cmd = null;
                // Hides the button while a command is starting and shows it again when the command
                // finishes.
                var cmdIfNotFinished = new Action<IGameCmd>(cmd1 =>
                {
                    HideButton.Set(true);
                });

                var cmdIfFinished = new Action<IGameCmd>(cmd1 =>
                {
                    HideButton.Set(false);
                });

                var hideShowButton = true;

                switch (boostType)
                {
                    case BoostTypeId.InstantTechnology:
                    {
                        cmd = new BuyTechnologyBoostCmd(CurrentState.SoRef);
                    }
                    break;
                    case BoostTypeId.InstantBuilding:
                    {
                        cmd = new BuyBuildingBoostCmd(CurrentState.SoRef);
                    }
                    break;
                    case BoostTypeId.InstantInventoryItem:
                    {
                        cmd = new BuyInventoryBoostCmd(CurrentState.SoRef);
                    }
                    break;
                    case BoostTypeId.InstantTroopsOrder:
                    {
                        cmd = new BuyTroopsOrderBoostCmd(CurrentState.OrderRef);
                    }
                    break;
                    // Without a group id no command is created and nothing runs.
                    case BoostTypeId.InstantTroopsQueue:
                    {
                        if (CurrentState.TroopsGroupId != null)
                        {
                            cmd = new BuyTroopsQueueBoostCmd(CurrentState.TroopsGroupId.Value);
                        }
                    }
                    break;
                    case BoostTypeId.DailyQuest:
                    {
                        cmd = new BuyDailyBoostCmd(CurrentState.QuestStateRef);
                    }
                    break;

                    case BoostTypeId.InstantSkill:
                    {
                        // Skill boosts run without the button callbacks.
                        hideShowButton = false;
                        cmd = new BuySkillBoostCmd(CurrentState.SkillRef);
                    }
                    break;
                    case BoostTypeId.InstantDragonAbility:
                    {
                        cmd = new BuyAbilityBoostCmd(CurrentState.AbilityRef);
                    }
                    break;
                }

                if (cmd != null)
                {
                    if (hideShowButton)
                    {
                        cmd.IfStarting(cmdIfNotFinished).IfFinished(cmdIfFinished);
                    }
                    cmd.Execute();
                }
            }
            else if (!CurrentState.UnitsRef.IsNull)
            {
                // Units have no boost type; they are returned instantly with the same hide and
                // show callbacks.
                var returnCmd = new UnitReturnInstantlyCmd(CurrentState.UnitsRef);
                returnCmd.IfStarting(cmd =>
                {
                    HideButton.Set(true);
                });
                returnCmd.IfFinished(cmd =>
                {
                    HideButton.Set(false);
                });
                returnCmd.Execute();
            }
        }

        /// <summary>
        /// Identifies the boost target. Each non-default constructor sets one reference, and
        /// QuestStateRef and TypeId are public fields set directly. The boost type is cached here,
        /// and construction info is reused between calls.
        /// </summary>
        public class State
        {
            public UserRef<QuestState> QuestStateRef;
            public long? TypeId;
            BoostTypeId? _boostType;
            ConstructionViewModelInfo _constructionInfo;

            public State() { }
            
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

            public State(UserRef<Ability> abilityRef)
            {
                AbilityRef = abilityRef;
            }

            /// <summary>
            /// The setters are private, so only the constructors set these.
            /// </summary>
            public TroopsGroupId? TroopsGroupId { get; private set; }
            public UserRef<SceneObject> SoRef { get; private set; }
            public UserRef<TroopsOrder> OrderRef { get; private set; }
            public UserRef<Unit> UnitsRef { get; private set; }
            public UserRef<Skill> SkillRef { get; private set; }
            public UserRef<Ability> AbilityRef { get; private set; }
            /// <summary>
            /// Set only inside GetBoostType, and only when UnitsRef is set.
            /// </summary>
            public bool MovingTroopsForvardFlag { get; private set; }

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

            public Ability GetAbility(UserReadContext user)
            {
                return AbilityRef.Get(user);
            }
            
            /// <summary>
            /// Reuses one info object and sets it again on every call from the first set reference,
            /// checked in this order: scene object, order, group, units, quest, skill, ability.
            /// </summary>
            public ConstructionViewModelInfo GetConstructionInfo(UserReadContext user)
            {
                if (_constructionInfo == null)
                {
                    _constructionInfo = new ConstructionViewModelInfo();
                }

                if (!SoRef.IsNull)
                {
                    var ci = SoRef.Get(user).ConstructionInfo;
                    _constructionInfo.Set(ci);
                }
                else if (!OrderRef.IsNull)
                {
                    DateTime? time = user.Troops.Factory.GetOrderTotalStartTime(OrderRef.Get(user));
                    TimeSpan? leftTime = user.Troops.Factory.GetOrderTotalTimeLeft(OrderRef.Get(user));
                    // The end time is normalized now plus the order's total left time; for
                    // example, 120 s left gives now + 120 s, and an unknown left time gives no
                    // end.
                    _constructionInfo.Set(time, leftTime != null ? user.Normalization.Time + leftTime : null);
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
                    // A quest without both times leaves the info object with its earlier values.
                    if (state.TimeStarted != null && state.TimeDeadline != null)
                    {
                        _constructionInfo.Set(state.TimeStarted.Value, state.TimeDeadline.Value);
                    }
                }
                else if (!SkillRef.IsNull)
                {
                    var ci = SkillRef.Get(user).ConstructionInfo;
                    _constructionInfo.Set(ci);
                }
                else if (!AbilityRef.IsNull)
                {
                    var ci = AbilityRef.Get(user).ConstructionInfo;
                    _constructionInfo.Set(ci);
                }

                return _constructionInfo;
            }
           
            /// <summary>
            /// Computed once and cached when non-null. Later checks overwrite earlier ones, so if
            /// several references are set the last match wins, ability over units over skill. Units
            /// set the type to null, so it is recomputed on every call and MovingTroopsForvardFlag
            /// is refreshed each time; a scene object that is none of the three kinds also stays
            /// null.
            /// </summary>
            public BoostTypeId? GetBoostType(UserReadContext user)
            {
                if (_boostType == null)
                {
                    if (!SoRef.IsNull)
                    {
                        var type = SoRef.Get(user).Type;
                        if (type.IsBuilding)
                        {
                            _boostType = BoostTypeId.InstantBuilding;
                        }
                        else if (type.IsTechnology)
                        {
                            _boostType = BoostTypeId.InstantTechnology;
                        } 
                        else if (type.IsInventoryItem)
                        {
                            _boostType = BoostTypeId.InstantInventoryItem;
                        }
                    }

                    if (!OrderRef.IsNull)
                    {
                        _boostType = BoostTypeId.InstantTroopsOrder;
                    }

                    if (TroopsGroupId != null)
                    {
                        _boostType = BoostTypeId.InstantTroopsQueue;
                    }

                    if (!QuestStateRef.IsNull)
                    {
                        _boostType = BoostTypeId.DailyQuest;
                    }

                    if (!SkillRef.IsNull)
                    {
                        _boostType = BoostTypeId.InstantSkill;
                    }

                    if (!UnitsRef.IsNull)
                    {
                        _boostType = null;
                        var units = UnitsRef.Get(user);
                        MovingTroopsForvardFlag = (units.StateMovingForward != null);
                    }

                    if (!AbilityRef.IsNull)
                    {
                        _boostType = BoostTypeId.InstantDragonAbility;
                    }
                }
                return _boostType;
            }

            /// <summary>
            /// Forces GetConstructionInfo to create a new info object on its next call.
            /// </summary>
            public void ClearConstructionInfo()
            {
                _constructionInfo = null;
            }
        }

        /// <summary>
        /// Unit movement direction captured in Set; None when it was never determined.
        /// </summary>
        public enum MovingTroopsState
        {
            None,
            Back,
            Forvard
        }

        private MovingTroopsState _movingTroopsStateOnInit;
        private Assets.Model.Gameplay.Common.Resources _boostCost;
        private bool _unitStateForvard;
    }
}
