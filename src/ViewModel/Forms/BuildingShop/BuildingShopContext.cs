/*
 * Drives the building shop form: it picks the tab and the collection to fill from the slot the
 * form was opened for, then filters and sorts the building types offered. Refresh resolves the
 * slot kind from static slot data. Turret, robot and decor slots fill DefensiveBuildings, other
 * slots fill RegularBuildings through tab 0, and with no slot the Workers tab is the only one
 * allowed. Tab changes from the view arrive through TabIndex.OnChange, which calls ChangeTab and
 * notifies the wizard helper. The workers collection is filled only while the Workers tab is open,
 * and it is cleared when another tab opens or the form is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Common.Contextes;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Forms.BuildingShop
{
    public class BuildingShopContext : FormContext<BuildingShopContext.State>
    {
        /// <summary>
        /// Values match TabIndex and are cast to ShopTab to index user.Buying.ShopTabs.
        /// </summary>
        public enum Tabs
        {
            RegularBuildings = 0,
            Workers = 1,
            DefensiveBuildings = 2,
        }

        #region Child objects

        public readonly BoolProperty IsShowDefensiveBuildings = new BoolProperty();
        public readonly Collection<BuildingShopItemContext> RegularBuildings = new Collection<BuildingShopItemContext>();
        public readonly Collection<BuildingShopWorkerItemContext> Workers = new Collection<BuildingShopWorkerItemContext>();
        public readonly Collection<BuildingShopItemContext> DefensiveBuildings = new Collection<BuildingShopItemContext>();
        public readonly Property<int> TabIndex = new Property<int>();

        #endregion

        #region Fields

        /// <summary>
        /// Keeps the workers collection from being filled or cleared twice in a row.
        /// </summary>
        private bool _workersEnabled;
        /// <summary>
        /// Tab last applied by ChangeTab or by the defensive branch of Refresh; ChangeTab compares
        /// it with the new tab to know when to clear the workers.
        /// </summary>
        private Tabs _openedTab;

        #endregion

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();

            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            SlotKindId? slotKind = GetCurrentSlotKind();
            if (slotKind == null)
            {
                // Without a known slot only the Workers tab may open, and any other requested tab
                // throws.
                if (CurrentState.TabToOpen != Tabs.Workers)
                    throw new NullReferenceException("SlotId must be setted");

                TabIndex.Set((int)CurrentState.TabToOpen);
                ChangeTab(user);
                return;
            }

            switch (slotKind)
            {
                case SlotKindId.Turrets:
                case SlotKindId.Robots:
                case SlotKindId.Decor:
                    IsShowDefensiveBuildings.Set(true);
                    _openedTab = Tabs.DefensiveBuildings;
                    FillBuildingCollections(user, DefensiveBuildings);
                    TitleText.SetLocalizedValue(slotKind == SlotKindId.Decor ? "forms-buildingShop-title" : "forms-buildingShop-towerDefence");
                    break;

                default:
                    TitleText.SetLocalizedValue("forms-buildingShop-title");
                    IsShowDefensiveBuildings.Set(false);
                    // When TabIndex is already 0, ChangeTab is called directly; otherwise the tab
                    // is set to 0 and rebuilding is left to the OnChange handler.
                    if(TabIndex.Value == 0)
                        ChangeTab(user);
                    else
                        TabIndex.Set(0);
                    break;
            }
        }

        protected override void RefreshFake()
        {
            // Fills each collection with fake items from ContextUtils.MakeFake: 25 regular
            // buildings, 4 workers and 25 defensive buildings.
            RegularBuildings.Set(25, ContextUtils.MakeFake<BuildingShopItemContext>);
            Workers.Set(4, ContextUtils.MakeFake<BuildingShopWorkerItemContext>);
            IsShowDefensiveBuildings.Set(true);
            DefensiveBuildings.Set(25, ContextUtils.MakeFake<BuildingShopItemContext>);
        }

        protected override void OnDisabled()
        {
            DisableWorkers();
        }

        private void TabIndexOnChange()
        {
            // Tab changes are ignored while the app model is not active.
            if (!AppModel.IsActive)
                return;
            
            using (var user = AppModel.ReadUserOrUseCurrent())
                ChangeTab(user);

            AppViewModel.MainScene.Context.Wizard.Utils.BuildingShopCheckTab((Tabs)TabIndex.Value);
        }

        private void ChangeTab(UserReadContext user)
        {
            Tabs lastTab = _openedTab;
            _openedTab = (Tabs) TabIndex.Value;

            // The Workers tab fills no building collection.
            if (_openedTab == Tabs.Workers)
            {
                EnableWorkers(user);
                return;
            }

            if (lastTab == Tabs.Workers)
                DisableWorkers();

            FillBuildingCollections(user, RegularBuildings);
        }

        private void FillBuildingCollections(UserReadContext user, Collection<BuildingShopItemContext> collection)
        {
            List<SceneObjectType> sceneObjectTypes;
            // When a robot is being replaced on the defensive tab, only types whose level 1
            // defence bonus is greater than that robot's level 1 bonus are offered, and types are
            // dropped when either value is missing.
            if (!CurrentState.CurrentRobotRef.IsNull && _openedTab == Tabs.DefensiveBuildings)
            {
                SceneObject robot = CurrentState.CurrentRobotRef.Get(user);
                BuildingLevelInfo sotRobotlevelInfo = robot.Type.BuildingInfo.GetLevelInfo(1);
                sceneObjectTypes = user.Buying.ShopTabs[(int)(ShopTab)_openedTab].Where(sot =>
                {
                    var levelInfo = sot.BuildingInfo.GetLevelInfo(1);
                    return levelInfo.DefenceBonusPoints != null && sotRobotlevelInfo.DefenceBonusPoints != null &&
                           levelInfo.DefenceBonusPoints > sotRobotlevelInfo.DefenceBonusPoints;
                }).ToList();
            }
            else
                sceneObjectTypes = user.Buying.ShopTabs[(int)(ShopTab)_openedTab];
            var slotKind = GetCurrentSlotKind();

            // Lock state per type id: a type is locked when Buyable reports any missing objects,
            // and Add throws if a tab lists the same id twice.
            var lockedTypesData = new Dictionary<long, bool>();
            foreach (var sot in sceneObjectTypes)
            {
                var missingObjects = sot.Buyable(user).MissingObjects;
                bool isLocked = missingObjects != null && missingObjects.Count > 0;
                lockedTypesData.Add(sot.Id, isLocked);
            }

            // Order: unlocked types before locked ones, then the quest-recommended type first,
            // then ascending by level 1 defence points on the defensive tab or by ShopWeight
            // elsewhere, with types lacking a value after those that have one, and finally by id.
            // For example, unlocked weights 3 and none plus a locked weight 1 sort as 3, none,
            // locked 1.
            sceneObjectTypes.Sort((a, b) =>
            {
                if (lockedTypesData[a.Id] && !lockedTypesData[b.Id])
                    return 1;

                if (!lockedTypesData[a.Id] && lockedTypesData[b.Id])
                    return -1;

                if (QuestsUtils.RecommendedQuestBuildingTypeId != null)
                {
                    if (a.Id == QuestsUtils.RecommendedQuestBuildingTypeId && b.Id != QuestsUtils.RecommendedQuestBuildingTypeId)
                        return -1;
                    else if (a.Id != QuestsUtils.RecommendedQuestBuildingTypeId && b.Id == QuestsUtils.RecommendedQuestBuildingTypeId)
                        return 1;
                }

                if (_openedTab == Tabs.DefensiveBuildings)
                {
                    int? levelWeightA = a.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;
                    int? levelWeightB = b.BuildingInfo.GetLevelInfo(1).DefenceBonusPoints;
                    if (levelWeightA != null)
                    {
                        if (levelWeightB == null)
                            return -1;
                        if (levelWeightA != levelWeightB)
                            return levelWeightA.Value.CompareTo(levelWeightB.Value);
                    }
                    else
                    {
                        if (levelWeightB != null)
                            return 1;
                    }
                }
                else
                {
                    if (a.GraphicsInfo.ShopWeight != null)
                    {
                        if (b.GraphicsInfo.ShopWeight == null)
                            return -1;
                        if (a.GraphicsInfo.ShopWeight.Value != b.GraphicsInfo.ShopWeight.Value)
                            return a.GraphicsInfo.ShopWeight.Value.CompareTo(b.GraphicsInfo.ShopWeight.Value);
                    }
                    else
                    {
                        if (b.GraphicsInfo.ShopWeight != null)
                            return 1;
                    }   
                }
                return a.Id.CompareTo(b.Id);
            });
            // The recommendation applies to this one fill only, so later fills use the normal
            // order.
            QuestsUtils.RecommendedQuestBuildingTypeId = null;

            int? sceneObjectScrollType = CurrentState.ScrollToSceneObjectTypeId;

            // On the defensive tab only types whose slot kind equals the current slot's kind are
            // kept, and none are kept when no slot kind is known; other tabs keep every type. Each
            // item also receives the scroll target, slot id and robot reference from the state.
            collection.Set(sceneObjectTypes.Where(sot => _openedTab != Tabs.DefensiveBuildings || (slotKind != null && !IsLockedBySlot(sot, slotKind.Value))).Select(sot => new BuildingShopItemContext.Data
            {
                Type = sot,
                IsLocked = lockedTypesData[sot.Id],
                ScrollToSceneObjectTypeId = sceneObjectScrollType,
                SlotId = CurrentState.SlotId,
                CurrentRobotRef = CurrentState.CurrentRobotRef
            }));
        }

        /// <summary>
        /// True when the type belongs to a slot kind other than the one being filled.
        /// </summary>
        private bool IsLockedBySlot(SceneObjectType sot, SlotKindId slotKind)
        {
            return slotKind != sot.BuildingInfo.SlotKind;
        }

        /// <summary>
        /// Looks up SlotId in static slot data, returning null when no id is set or no slot matches
        /// it.
        /// </summary>
        private SlotKindId? GetCurrentSlotKind()
        {
            if (CurrentState.SlotId != null)
            {
                SlotInfo slot = StaticData.Current.SlotData.Slots.Find(s => s.Id == CurrentState.SlotId);
                if (slot != null)
                    return slot.KindId;
            }
            return null;
        }

        private void EnableWorkers(UserReadContext user)
        {
            if (_workersEnabled)
                return;

            // Creates one item for each of the user's workers, by index.
            Workers.SetByIndex(user.Workers.Workers.Length);
            _workersEnabled = true;
        }

        private void DisableWorkers()
        {
            if (!_workersEnabled)
                return;

            Workers.Set(null);
            _workersEnabled = false;
        }

        /// <summary>
        /// SlotId sets the slot kind, ScrollToSceneObjectTypeId and SlotId are passed on to every
        /// item, and TabToOpen is used only when no slot is known. CurrentRobotRef, when set,
        /// filters the defensive types by that robot's defence bonus.
        /// </summary>
        public class State
        {
            #region Imports

            public int? SlotId;
            public int? ScrollToSceneObjectTypeId;
            public Tabs TabToOpen;

            #endregion

            #region Exports

            public UserRef<SceneObject> CurrentRobotRef = default(UserRef<SceneObject>);

            #endregion
        }
    }
}
