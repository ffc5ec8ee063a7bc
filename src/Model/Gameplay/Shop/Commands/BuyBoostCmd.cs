/*
 * Buys a boost for the user's sector, paid with resources or with one black market item. A boost
 * is either an instant or shortened finish for a building, technology, troop order, troop group
 * queue, daily quest or skill, or a resource mining acceleration. A constructor records a
 * reference to the target and calls Init. Validate then fills ObjectId, RequestedObjectLevel and
 * either the price or _item, and runs the checks. PreEdit applies the boost and charges, Edit
 * boosts a troops queue and refunds any price difference, and Undo reverses PreEdit with the times
 * PreEdit saved, so all phases share this instance's fields.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System;

using Assets.Model.Gameplay.Units;
namespace Assets.Model.Gameplay.Shop.Commands
{
    public class BuyBoostCmd : UserEditCmd<BuyBoostCmd.Input, BuyBoostCmd.Output>
    {
        /// <summary>
        /// Request for the boost: Init fills TypeId, BlackMarketItemId and ResourceBoostPercentage,
        /// and Validate fills ObjectId, RequestedObjectLevel and Price.
        /// </summary>
        public class Input
        {
            [Json("t")]
            public BoostTypeId TypeId;

            /// <summary>
            /// Holds the instance id for buildings, the type id for technologies and skills, and
            /// the quest id for daily quests. For a troops order it is the order id, and for a
            /// troops queue the group id.
            /// </summary>
            [Json("i")]
            public long? ObjectId;

            /// <summary>
            /// Level the target is being upgraded to, taken in Validate as its current level plus
            /// one; PreEdit and Undo change construction times only while this still matches.
            /// </summary>
            [Json("l")]
            public int? RequestedObjectLevel;
            
            /// <summary>
            /// Init sets -1, and resource mining boosts are looked up with this value together with
            /// TypeId.
            /// </summary>
            [Json("r")]
            public int ResourceBoostPercentage;

            [Json("a")]
            public bool AutoRenewal;

            [Json("b")]
            public int? BlackMarketItemId;

            /// <summary>
            /// Computed by Validate only when paying with resources; otherwise it keeps its current
            /// value and the resource checks are skipped.
            /// </summary>
            [Json("p")]
            public Resources Price;
        }

        /// <summary>
        /// Output.Price is compared with Input.Price in Edit to return any overpayment.
        /// </summary>
        public class Output
        {
            [Json("r")]
            public Resources Price;

            [Json("u")]
            public DateTime? ResourceBoostUntil;
        }

        #region InstantConstruction
        
        /// <summary>
        /// Order id or group id, set only by the id-based constructor for the two troops boost
        /// types.
        /// </summary>
        private readonly long _objectId;
        /// <summary>
        /// Building or technology targeted by the boost, resolved again in each phase through the
        /// user context passed in.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef;

        /// <summary>
        /// Resolves the target from a raw id with the read or current user. A building is found by
        /// instance id, a technology by indexing Technologies and a daily quest by state id, and
        /// troop ids are stored as they are. Other types, such as skills or resource boosts, get no
        /// reference here.
        /// </summary>
        public BuyBoostCmd(BoostTypeId typeId, long objectId, int? blackMarketItemId = null)
        {
            EventCategory = EventCategory.Shop;
            
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                switch (typeId)
                {
                    case BoostTypeId.InstantBuilding:
                        _sceneObjectRef = new UserRef<SceneObject>(user, user.Sector.GetBuilding(objectId));
                        break;

                    case BoostTypeId.InstantTechnology:
                        _sceneObjectRef = new UserRef<SceneObject>(user, user.Technologies[(int)objectId]);
                        break;
                    case BoostTypeId.DailyQuest:
                        _dailyStateRef = new UserRef<QuestState>(user, user.Quests.GetStateById((int)objectId));
                        break;
                    
                    case BoostTypeId.InstantTroopsOrder:
                    case BoostTypeId.InstantTroopsQueue:
                        _objectId = objectId;
                        break;
                }
            }

            Init(typeId, blackMarketItemId);
        }

        public BuyBoostCmd(BoostTypeId typeId, UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null)
        {
            _sceneObjectRef = sceneObjectRef;
            Init(typeId, blackMarketItemId);
        }
        /// <summary>
        /// Daily quest state for DailyQuest boosts.
        /// </summary>
        private UserRef<QuestState> _dailyStateRef;
        /// <summary>
        /// Skill for InstantSkill boosts.
        /// </summary>
        private UserRef<Skill> _skillRef;
        public BuyBoostCmd(BoostTypeId typeId, UserRef<QuestState> questStateRef, int? blackMarketItemId = null)
        {
            _dailyStateRef = questStateRef;
            Init(typeId, blackMarketItemId);
        }

        public BuyBoostCmd(BoostTypeId typeId, UserRef<Skill> skillRef, int? blackMarketItemId = null)
        {
            _skillRef = skillRef;
            Init(typeId, blackMarketItemId);
        }

        /// <summary>
        /// Starts the command under the name BuyBoost, leaving ObjectId and Price for Validate to
        /// fill.
        /// </summary>
        private void Init(BoostTypeId typeId, int? blackMarketItemId)
        {
            Init(
                "BuyBoost",
                new Input
                    {
                        TypeId = typeId,
                        ResourceBoostPercentage = -1,
                        BlackMarketItemId = blackMarketItemId
                    }
            );
        }

        /// <summary>
        /// Resolves all three target references, then takes ObjectId from the one that matches the
        /// boost type. With resource payment the shop price for that type and id is fetched; with a
        /// black market item, _item is loaded instead. Ends by running the public Validate checks.
        /// </summary>
        protected override void Validate(UserReadContext user, Input input)
        {
            SceneObject target = _sceneObjectRef.Get(user);
            QuestState dailyState = _dailyStateRef.Get(user);
            Skill skill = _skillRef.Get(user);
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                case BoostTypeId.InstantTechnology:
                    if (target == null)
                    {
                        throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
                    }
                    // Buildings are addressed by instance Id and technologies by TypeId, matching
                    // how InstantTechnologyOrBuilding looks them up again.
                    input.ObjectId = input.TypeId == BoostTypeId.InstantBuilding ? target.Id : target.TypeId;
                    // Example: a building at level 3 being upgraded gives 4; if it has reached
                    // level 4 by the time PreEdit runs, its times are left alone.
                    input.RequestedObjectLevel = target.Level + 1;
                    break;
                case BoostTypeId.DailyQuest:
                    input.ObjectId = dailyState.QuestId;
                    break;
                case BoostTypeId.InstantTroopsOrder:
                case BoostTypeId.InstantTroopsQueue:
                    input.ObjectId = _objectId;
                    break;
                case BoostTypeId.InstantSkill:
                    input.ObjectId = skill.TypeId;
                    break;
            }

            if (input.BlackMarketItemId == null)
            {
                input.Price = user.Shop.GetInstantObjectPrice(input.TypeId, input.ObjectId);
            }
            else
            {
                // _item is read by PreEdit, Edit and Undo to choose black market handling and the
                // boost length.
                _item = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);
            }
            
            Validate(user, input, input.Price);
        }

        /// <summary>
        /// Applies the boost for every type except InstantTroopsQueue, which Edit handles, then
        /// takes the payment. It then recalculates construction acceleration, workers and buying
        /// state so they reflect the changed times.
        /// </summary>
        protected override void PreEdit(UserEditContext user, Input input)
        {
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                case BoostTypeId.InstantTechnology:
                    InstantTechnologyOrBuilding(user, input);
                    break;
                case BoostTypeId.InstantTroopsOrder:
                    InstantTroopsOrder(user, input);
                    break;
                case BoostTypeId.DailyQuest:
                    InstantDaily(user, input);
                    break;
                
                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:
                    BuyResourceMiningAcceleration(user, input);
                    break;
                
                case BoostTypeId.InstantSkill:
                    InstantSkill(user, input);
                    break;
            }

            if (input.BlackMarketItemId == null)
            {
                user.Resources.Substract(input.Price);
            }
            else
            {
                // One item of this black market type is used up per boost.
                user.BlackMarket.RemoveItems(_item.Id, 1);
            }

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        /// <summary>
        /// Boosts a troops queue, then, for resource payment, adds back Input.Price minus
        /// Output.Price when they differ: 100 charged in PreEdit and 80 in Output returns 20.
        /// </summary>
        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            switch (input.TypeId)
            {
                case BoostTypeId.InstantTroopsQueue:
                    InstantTroopsQueue(user, input);
                    break;
            }

            if (input.BlackMarketItemId == null)
            {
                if (input.Price.NotEquals(output.Price))
                {
                    user.Resources.Add(input.Price.Substract(output.Price));
                }
            }
        }

        /// <summary>
        /// Mirrors PreEdit: restores the target through the per-type undo, returns the resources or
        /// the black market item, and runs the same recalculations.
        /// </summary>
        protected override void Undo(UserEditContext user, Input input)
        {
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                case BoostTypeId.InstantTechnology:
                    UndoInstantTechnologyOrBuilding(user, input);
                    break;
                case BoostTypeId.InstantTroopsOrder:
                    UndoInstantTroopsOrder(user, input);
                    break;
                case BoostTypeId.DailyQuest:
                    UndoInstantDaily(user, input);
                    break;

                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:
                    UndoBuyResourceMiningAcceleration(user, input);
                    break;
                case BoostTypeId.InstantSkill:
                    InstantSkillUndo(user, input);
                    break;
            }
            
            if (input.BlackMarketItemId == null)
            {
                user.Resources.Add(input.Price);
            }
            else
            {
                // Returns the item used up in PreEdit.
                user.BlackMarket.AddItems(_item.Id, 1, true);
            }

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
        }
        
        /// <summary>
        /// Throws ClientLogicException when the boost cannot be bought. The resource check runs
        /// only when no black market item is used; for buildings and technologies it is also
        /// skipped when price is null.
        /// </summary>
        public void Validate(UserReadContext user, Input input, Resources price)
        {
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                case BoostTypeId.InstantTechnology:
                    // ObjectId is filled from the target in Validate, and null is reported as not
                    // found.
                    if (input.ObjectId != null)
                    {
                        var target = _sceneObjectRef.Get(user);
                        // Only objects still under construction can be boosted.
                        if (target == null || !target.InProgress)
                        {
                            throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
                        }
                        if (target.BuildingInfo != null && target.BuildingInfo.Broken)
                        {
                            throw new ClientLogicException(ErrorCode.Boost_CannotBoostBrokenBuilding, "Can not boost broken building");
                        }
                        if (target.Type.BuildingInfo != null && target.Type.BuildingInfo.BoostIsNotAllowed)
                        {
                            throw new ClientLogicException(ErrorCode.Boost_CannotBoostBuilding, "Can not boost broken building");
                        }
                        if (input.BlackMarketItemId == null 
                            && price != null && !user.Resources.IsEnough(price))
                        {
                            throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
                        }
                    }                    
                    else
                    {
                        throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");
                    }
                    break;
                case BoostTypeId.InstantTroopsOrder:
                case BoostTypeId.InstantTroopsQueue:
                    // Takes the hourly sector income at the normalization time plus the troops
                    // contribution; money per hour must stay above MinimalMoneyBalance. A setting
                    // of 0 turns the check off, and with 10 an income of 10 per hour or less is
                    // rejected.
                    var res = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false);
                    var troopsBonus = NEventBase.CalculateTroopsResources(user);
                    res.RealPerHour.Add(troopsBonus);
                    
                    if (StaticData.Current.MinimalMoneyBalance != 0 && res.RealPerHour.Money <= StaticData.Current.MinimalMoneyBalance)
                    {
                        throw new ClientLogicException(ErrorCode.Shop_TooLowMoneyBalance, "Too low credits balance to boost troops");
                    }
                    
                    if (input.BlackMarketItemId == null && !user.Resources.IsEnough(price))
                    {
                        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
                    }
                    break;
                case BoostTypeId.DailyQuest:
                    // The quest must exist, be in progress and belong to the daily category.
                    QuestState dailyState = _dailyStateRef.Get(user);
                    if (dailyState == null)
                    {
                        throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");
                    }

                    Quests.Data.Quest quest = user.Quests[dailyState.QuestId];
                    if (dailyState.StateId != QuestStateId.InProgress
                        || quest.CategoryId != QuestCategoryId.Daily)
                    {
                        throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");
                    }

                    if (input.BlackMarketItemId == null && !user.Resources.IsEnough(price))
                    {
                        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
                    }
                    break;
                case BoostTypeId.InstantSkill:
                    var skill = _skillRef.Get(user);
                    // A skill counts as in progress only when both start and finish times are set;
                    // InstantSkill reads both with .Value.
                    if (!skill.ConstructionInfo.ConstructionStartTime.HasValue || !skill.ConstructionInfo.ConstructionFinishTime.HasValue)
                    {
                        throw new ClientLogicException(ErrorCode.Skill_SkillInstantIsNotInProgress, "Skill instant is not in progress");
                    }

                    if (input.BlackMarketItemId == null && !user.Resources.IsEnough(price))
                    {
                        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
                    }
                    break;
            }
        }

        /// <summary>
        /// Boosts every order in the troops group given by ObjectId. Without an item each order
        /// finishes now, and the model is normalized after each one. With an item the boost time is
        /// handed down the queue: after normalizing, whatever BoostTime is left on an order goes to
        /// the next. If 200 s of a 600 s boost remain on the first order, the second gets 200 s.
        /// The loop stops once an order's BoostTime is cleared.
        /// </summary>
        private void InstantTroopsQueue(UserEditContext user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper factory = user.Troops.Factory;
            TroopsOrder[] group = factory.GetOrders((TroopsGroupId) input.ObjectId.Value);

            if (group.Length > 0)
            {
                if (_item == null)
                {
                    foreach (TroopsOrder order in group)
                    {
                        order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                        order.ConstructionInfo.InstantFinish = true;
                        order.FinishAll = true;
                        Normalizer.Normalize(user, user.Normalization.Time);
                    }
                }
                else
                {
                    var time = TimeSpan.FromSeconds(_item.BoostData.TimeSeconds);
                    foreach (TroopsOrder order in group)
                    {
                        order.BoostTime = time;
                        order.BoostNormalizationTime = user.Normalization.Time;
                        Normalizer.Normalize(user, user.Normalization.Time);

                        if (!order.BoostTime.HasValue)
                        {
                            break;
                        }
                        
                        time = order.BoostTime.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Without an item it finishes one order now and saves its old finish time for undo. With
        /// an item it gives the order the item's boost time from the current normalization time. A
        /// missing order is ignored.
        /// </summary>
        private void InstantTroopsOrder(UserEditContext user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper factory = user.Troops.Factory;
            TroopsOrder order = factory.GetOrder(input.ObjectId.Value);
            
            if (order != null)
            {
                if (_item == null)
                {
                    // The order must have a finish time, since .Value is read here.
                    _prevFinishTime = order.ConstructionInfo.ConstructionFinishTime.Value;
                    order.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    order.ConstructionInfo.InstantFinish = true;
                    order.FinishAll = true;
                }
                else
                {
                    order.BoostTime = TimeSpan.FromSeconds(_item.BoostData.TimeSeconds);
                    order.BoostNormalizationTime = user.Normalization.Time;
                }
            }
        }

        /// <summary>
        /// Reverses InstantTroopsOrder on the same order id, restoring the saved finish time or
        /// clearing the boost time.
        /// </summary>
        private void UndoInstantTroopsOrder(UserEditContext user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            TroopsFactoryWrapper factory = user.Troops.Factory;
            TroopsOrder order = factory.GetOrder(input.ObjectId.Value);
            
            if (order != null)
            {
                if (_item == null)
                {
                    order.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
                    order.ConstructionInfo.InstantFinish = false;
                    order.FinishAll = false;
                }
                else
                {
                    order.BoostTime = null;
                    order.BoostNormalizationTime = null;
                }
            }
        }

        /// <summary>
        /// Times saved by PreEdit for Undo; each branch writes the fields it needs, and one
        /// instance buys only one boost type, so no other branch overwrites them.
        /// </summary>
        private DateTime _prevFinishTime;
        private DateTime _prevStartTime;

        /// <summary>
        /// Looks the target up again by ObjectId and marks it for instant finish; times change only
        /// while the requested level still equals the level under construction. Without an item it
        /// finishes now. With an item, start and finish both move earlier by the item's seconds,
        /// keeping the duration. Example: finishing in 2 h with a 3600 s item gives finishing in 1
        /// h and a rescheduled notification. Finishing in 30 min with the same item would already
        /// be past, so it finishes now and the notification is only cancelled.
        /// </summary>
        private void InstantTechnologyOrBuilding(UserEditContext user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            var target = input.TypeId == BoostTypeId.InstantBuilding 
                ? user.Sector.GetBuilding(input.ObjectId.Value)
                : user.Technologies[(int)input.ObjectId.Value];

            if (input.RequestedObjectLevel != null 
                && input.RequestedObjectLevel.Value == target.Level + 1)
            {
                _prevFinishTime = target.ConstructionInfo.ConstructionFinishTime.Value;
                _prevStartTime = target.ConstructionInfo.ConstructionStartTime.Value;
                if (_item == null)
                {
                    target.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(input, target);
                }
                else
                {
                    var correctedFinishTime =
                        _prevFinishTime.AddSeconds(-_item.BoostData.TimeSeconds);
                    if (correctedFinishTime > user.Normalization.Time)
                    {
                        target.ConstructionInfo.ConstructionFinishTime = correctedFinishTime;
                        target.ConstructionInfo.ConstructionStartTime = _prevStartTime.AddSeconds(-_item.BoostData.TimeSeconds);
                        CancelLocalNotification(input, target);
                        ScheduleLocalNotification(input, target);
                    }
                    else
                    {
                        target.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;	
                        CancelLocalNotification(input, target);
                    }
                }
            }

            // Set even when the level no longer matches.
            target.ConstructionInfo.InstantFinish = true;
        }
        
        /// <summary>
        /// Restores the saved times under the same level test, clears instant finish, and replaces
        /// any notification with one at the restored finish time.
        /// </summary>
        private void UndoInstantTechnologyOrBuilding(UserEditContext user, BuyBoostCmd.Input input)
        {
            if (input.ObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ObjectIdNotSet, "ObjectId should be supplied for object boost");
            }

            var target = input.TypeId == BoostTypeId.InstantBuilding 
                ? user.Sector.GetBuilding(input.ObjectId.Value)
                : user.Technologies[(int) input.ObjectId.Value];

            if (input.RequestedObjectLevel != null 
                && input.RequestedObjectLevel.Value == target.Level + 1)
            {
                target.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
                target.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            }

            target.ConstructionInfo.InstantFinish = false;

            CancelLocalNotification(input, target);
            ScheduleLocalNotification(input, target);
        }

        /// <summary>
        /// Nothing is scheduled without a finish time; buildings are keyed by instance id and
        /// research by type id, both for the next level.
        /// </summary>
        private void ScheduleLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            if (!sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }

            DateTime when = sceneObject.ConstructionInfo.ConstructionFinishTime.Value;

            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                    AppModel.LocalNotifications.ScheduleBuilding((int)sceneObject.Id, sceneObject.TypeId, sceneObject.NextLevel, when);
                    break;
                case BoostTypeId.InstantTechnology:
                    AppModel.LocalNotifications.ScheduleResearch(sceneObject.TypeId, sceneObject.NextLevel, when);
                    break;
            }
        }

        /// <summary>
        /// Uses the same keys as ScheduleLocalNotification; other boost types have no notification
        /// here.
        /// </summary>
        private void CancelLocalNotification(BuyBoostCmd.Input input, SceneObject sceneObject)
        {
            switch (input.TypeId)
            {
                case BoostTypeId.InstantBuilding:
                    AppModel.LocalNotifications.CancelBuilding((int)sceneObject.Id);
                    break;
                case BoostTypeId.InstantTechnology:
                    AppModel.LocalNotifications.CancelResearch(sceneObject.TypeId);
                    break;
            }
        }

        /// <summary>
        /// Needs a deadline and saves it for undo. With an item, the deadline moves earlier by the
        /// item's seconds and the notification moves with it, as long as the new deadline is still
        /// after the normalization time. Otherwise the deadline is kept and only the notification
        /// is cancelled.
        /// </summary>
        private void InstantDaily(UserEditContext user, Input input)
        {
            QuestState state = _dailyStateRef.Get(user);
            if (state.TimeDeadline == null)
            {
                throw new InvalidOperationException("deadline must be not null");
            }
            
            _prevFinishTime = state.TimeDeadline.Value;
            
            if (input.BlackMarketItemId != null)
            {
                var correctedFinishTime = 
                    state.TimeDeadline.Value.AddSeconds(-_item.BoostData.TimeSeconds);
                
                if (correctedFinishTime > user.Normalization.Time)
                {
                    state.TimeDeadline = correctedFinishTime;

                    AppModel.LocalNotifications.CancelDailyQuest(state.QuestId);
                    AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, correctedFinishTime);
                    return;
                }
            }

            AppModel.LocalNotifications.CancelDailyQuest(state.QuestId);
        }

        /// <summary>
        /// Restores the saved deadline when an item was used, then schedules the notification again
        /// at that deadline in both cases.
        /// </summary>
        private void UndoInstantDaily(UserEditContext user, BuyBoostCmd.Input input)
        {
            QuestState state = _dailyStateRef.Get(user);
            if (state.TimeDeadline == null)
            {
                throw new InvalidOperationException("deadline must be not null");
            }

            if (input.BlackMarketItemId != null)
            {
                state.TimeDeadline = _prevFinishTime;

                AppModel.LocalNotifications.CancelDailyQuest(state.QuestId);
                AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, _prevFinishTime);
            }
            else
            {
                AppModel.LocalNotifications.ScheduleDailyQuest(state.QuestId, _prevFinishTime);
            }
        }

        /// <summary>
        /// Finds the boost type for TypeId and ResourceBoostPercentage and adds it from the
        /// normalization time with the auto-renewal flag.
        /// </summary>
        private void BuyResourceMiningAcceleration(UserEditContext user, Input input)
        {
            var boostType = StaticData.GetResourceMiningBoostType(input.TypeId, input.ResourceBoostPercentage);

            if (boostType == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "Could not found boost");
            }

            user.ConstructionData.AddMiningBoost(user.Normalization.Time, boostType, input.AutoRenewal);
        }

        /// <summary>
        /// Removes every mining boost with the found BoostTypeId, not only the one PreEdit added.
        /// </summary>
        private void UndoBuyResourceMiningAcceleration(UserEditContext user, Input input)
        {
            var boostType = StaticData.GetResourceMiningBoostType(input.TypeId, input.ResourceBoostPercentage);

            if (boostType == null)
            {
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "Could not found boost");
            }

            user.ConstructionData.ResourceMiningBoosts.RemoveAll(b => b.TypeId == boostType.BoostTypeId);
        }

        /// <summary>
        /// Saves both times, then finishes now or, with an item, moves start and finish earlier by
        /// the item's seconds. If the shortened finish is not after the normalization time, it
        /// finishes now instead. The skill is marked for instant finish and its notification
        /// cancelled.
        /// </summary>
        private void InstantSkill(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            _prevStartTime = skill.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = skill.ConstructionInfo.ConstructionFinishTime.Value;
            
            if (input.BlackMarketItemId == null)
            {
                skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
            }
            else
            {
                var correctedFinishTime = _prevFinishTime.AddSeconds(-_item.BoostData.TimeSeconds);
                
                if (correctedFinishTime <= user.Normalization.Time)
                {
                    skill.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                }
                else
                {
                    skill.ConstructionInfo.ConstructionFinishTime = 
                        correctedFinishTime;

                    skill.ConstructionInfo.ConstructionStartTime =
                        _prevStartTime.AddSeconds(-_item.BoostData.TimeSeconds);
                }
            }

            skill.ConstructionInfo.InstantFinish = true;

            AppModel.LocalNotifications.CancelSkill(skill.TypeId);
        }
        
        /// <summary>
        /// Restores the saved times and schedules the notification for the next level at the old
        /// finish time.
        /// </summary>
        private void InstantSkillUndo(UserEditContext user, Input input)
        {
            Skill skill = _skillRef.Get(user);

            skill.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            skill.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            skill.ConstructionInfo.InstantFinish = false;

            AppModel.LocalNotifications.ScheduleSkill(skill.TypeId, skill.ConstructionInfo.Level + 1, _prevFinishTime);
        }

        #endregion
        
        /// <summary>
        /// Black market item used as payment; null when paying with resources. Set in Validate and
        /// read by the later phases to choose item handling and boost length.
        /// </summary>
        private BlackMarketItem _item;
    }
}
