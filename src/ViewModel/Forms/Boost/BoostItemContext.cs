/*
 * Represents one black-market boost item as a bindable row. Set stores the caller's state and
 * fills the localized display texts and the raw acceleration numbers from the item's boost data.
 * OnUseItem later reads that same stored state to choose a purchase command, by BoostTypeId or,
 * when that is null, by the units reference. Every command it builds forwards its start and finish
 * to the state's OnStart and OnFinish events. Set must run before OnUseItem, because OnUseItem
 * reads _currentState without checking it.
 */
using System;
using Debug = UnityEngine.Debug;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
namespace Assets.ViewModel.Forms.Boost
{
    public class BoostItemContext : SimpleContext
    {
        /// <summary>
        /// Holds the inputs for one row: the item and owned count for display, plus the possible
        /// targets. OnUseItem reads only the reference that matches BoostTypeId, or Units when
        /// BoostTypeId is null.
        /// </summary>
        public class State
        {
            public BlackMarketItem Item;
            public int Count;
            /// <summary>
            /// Selects the branch in OnUseItem. A null value switches to the units return boost.
            /// </summary>
            public BoostTypeId? BoostTypeId;
            /// <summary>
            /// Read only for InstantTroopsQueue, where it is cast to int before it goes to the
            /// command.
            /// </summary>
            public TroopsGroupId? TroopsGroupId;
            public UserRef<QuestState> QuestStateRef;
            public UserRef<SceneObject> SoRef;
            public UserRef<TroopsOrder> OrderRef;
            public UserRef<Skill> SkillRef;
            public UserRef<Unit> Units;
            public UserRef<Assets.Model.Base.Gameplay.Dragon.Data.Ability> AbilityRef;
            public bool IsTroopsGoingBack;
            /// <summary>
            /// The owned item to spend; it may differ from Item.Id when several items share a row.
            /// </summary>
            public int? IdToUse;
            /// <summary>
            /// Both events are enqueued from the IfStarting and IfFinished callbacks of whichever
            /// command OnUseItem runs.
            /// </summary>
            public EventNoExcept OnStart = new EventNoExcept();
            public EventNoExcept OnFinish = new EventNoExcept();
        }

        public readonly IntProperty AccelerationIconId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AccelerationValue = new StringProperty();
        public readonly StringProperty AmountInStock = new StringProperty();
        public readonly StringProperty UseButtonText = new StringProperty();
        /// <summary>
        /// These are the raw numbers behind the formatted text, copied from the item's BoostData in
        /// Set.
        /// </summary>
        public double AccelerationSeconds { get; private set; }
        public double AccelerationCoefficient { get; private set; }
        private State _currentState;
        public void Set(State state)
        {
            // The state is stored before the null check, so OnUseItem also sees a state with no
            // item. In that case every display property keeps its previous value.
            _currentState = state;
            if (state.Item == null)
                return;

            UseButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"));
            AccelerationIconId.Set(Assets.Model.Common.Misc.BoostsHelper.GetAccelerationBoostIconId(_currentState.Item));
            AmountInStock.Set(Localizer.Instance.Localize("forms-blackMarket-items-inStock", state.Count));
            Name.Set(Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostHeader"));
            // TimeSeconds becomes a TimeSpan that is formatted in full mode; for example, 3600
            // becomes one hour before formatting. The result is inserted into the localized
            // acceleration text.
            AccelerationValue.Set(Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostAcceleration", Assets.Model.Common.Misc.DateFormatHelper.GetDateTimeString(TimeSpan.FromSeconds(_currentState.Item.BoostData.TimeSeconds), Assets.Model.Common.Misc.DateFormatModes.Full)));
            AccelerationSeconds = _currentState.Item.BoostData.TimeSeconds;
            AccelerationCoefficient = _currentState.Item.BoostData.SpeedUpCoeficient;
        }

        /// <summary>
        /// Falls back to the item's own Id when no owned id is given. For example, IdToUse 42 wins
        /// over Item.Id 7, and a null IdToUse gives 7.
        /// </summary>
        private int ItemIdToUse
        {
            get { return _currentState.IdToUse ?? _currentState.Item.Id; }
        }

        public void OnUseItem()
        {
            Debug.ClearDeveloperConsole();
            // Without an item, or while the app model is inactive, no command runs and neither
            // event fires.
            if (_currentState.Item == null || !AppModel.IsActive)
                return;
            if (_currentState.BoostTypeId != null)
            {
                // Each boost type passes a different target: a scene object, skill, ability, order
                // id, troops group number or quest id. Values not listed here do nothing.
                switch (_currentState.BoostTypeId)
                {
                    case BoostTypeId.InstantBuilding:
                    case BoostTypeId.InstantTechnology:
                        // Buildings and technologies share this branch because both target the
                        // scene object reference.
                        new BuyBoostCmd(_currentState.BoostTypeId.Value, _currentState.SoRef, ItemIdToUse)
                            .IfStarting(cmd => _currentState.OnStart.Enqueue())
                            .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                            .Execute();
                        break;
                    case BoostTypeId.InstantSkill:
                        new BuyBoostCmd(_currentState.BoostTypeId.Value, _currentState.SkillRef, ItemIdToUse)
                            .IfStarting(cmd => _currentState.OnStart.Enqueue())
                            .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                            .Execute();
                        break;
                    case BoostTypeId.InstantDragonAbility:
                        new Assets.Model.Base.Gameplay.Shop.Commands.BuyAbilityBoostCmd(_currentState.AbilityRef, ItemIdToUse)
                            .IfStarting(cmd => _currentState.OnStart.Enqueue())
                            .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                            .Execute();
                        break;
                    case BoostTypeId.InstantTroopsOrder:
                        // The order reference is resolved to its Id inside a read-user scope. That
                        // scope is disposed before the command runs, so the command receives only
                        // the plain id.
                        long orderId;
                        using (var user = AppModel.ReadUser())
                        {
                            orderId = _currentState.OrderRef.Get(user).Id;
                        }

                        new BuyBoostCmd(BoostTypeId.InstantTroopsOrder, orderId, ItemIdToUse)
                            .IfStarting(cmd => _currentState.OnStart.Enqueue())
                            .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                            .Execute();
                        break;
                    case BoostTypeId.InstantTroopsQueue:
                        // With no troops group id, nothing is sent and neither event fires.
                        if (_currentState.TroopsGroupId != null)
                            new BuyBoostCmd(BoostTypeId.InstantTroopsQueue, (int) _currentState.TroopsGroupId.Value,
                                ItemIdToUse)
                                .IfStarting(cmd => _currentState.OnStart.Enqueue())
                                .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                                .Execute();
                        break;
                    case BoostTypeId.DailyQuest:
                        long questId;
                        using (var user = AppModel.ReadUser())
                        {
                            // As with orders, the quest is resolved to its QuestId before the read
                            // scope closes.
                            questId = _currentState.QuestStateRef.Get(user).QuestId;
                        }

                        new BuyBoostCmd(BoostTypeId.DailyQuest, questId, ItemIdToUse)
                            .IfStarting(cmd => _currentState.OnStart.Enqueue())
                            .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                            .Execute();
                        break;
                }
            }
            else if (!_currentState.Units.IsNull)
            {
                new UnitReturnBoostCmd(_currentState.Units, ItemIdToUse)
                    .IfStarting(cmd => _currentState.OnStart.Enqueue())
                    .IfFinished(cmd => _currentState.OnFinish.Enqueue())
                    .Execute();
            }
        }
    }
}
