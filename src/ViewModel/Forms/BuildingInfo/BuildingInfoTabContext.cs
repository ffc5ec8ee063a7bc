/*
 * Builds the main panel of the building info form from one scene object. Set stores the object,
 * slot, optional slot occupant and mode, then marks the context for resubscription. Subscribe
 * registers the object's construction, purchase, type and sector removal events, remembers the
 * current level and wires up the construct or upgrade control. Refresh classifies the object's
 * state through BuildingInfoHelper and fills the child contexts that match that state. Starting
 * construction from the upgrade control switches the stored reference to the new object and
 * resubscribes.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Forms.UnitInfo;
using System;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class BuildingInfoTabContext : RefreshableContext
    {
        #region Properties
        public readonly BoolProperty DefenceButtonsVisibility = new BoolProperty();
        public readonly BoolProperty BattleParametersVisibility = new BoolProperty();
        public readonly BoolProperty AchievementProgressVisibility = new BoolProperty();
        public readonly IntProperty DescriptionTypeId = new IntProperty();
        public readonly IntProperty ConstructionInfoTypeId = new IntProperty();
        public readonly IntProperty BuildingStateTypeId = new IntProperty();
        public readonly IntProperty BuildingModeId = new IntProperty();
        #endregion

        #region Contextes
        public readonly BuildingDescriptionContext Description = new BuildingDescriptionContext();
        public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
        public readonly BuildingCharacteristicsContext Characteristics = new BuildingCharacteristicsContext();
        public readonly RequiredObjectsContext RequiredObjects = new RequiredObjectsContext();
        public readonly BuildingSaleInfoContext SaleInfo = new BuildingSaleInfoContext();
        public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();
        public readonly DefenceBuildingControlsContext DefenseBuildingControlls = new DefenceBuildingControlsContext();
        public readonly UnitParametersContext BattleParameters = new UnitParametersContext();
        #endregion

        private UserRef<SceneObject> _sceneObjectRef;
        private UserRef<SceneObject> _currentRobotRef;
        private int? _slotId;
        /// <summary>
        /// Raised by Set. SetUpgradeObject and the handler removal in Subscribe only act while it
        /// is set.
        /// </summary>
        private bool _isUpgradeObjectControlDirty;
        /// <summary>
        /// Written by GetBuildingStateType in Refresh and read by SetStatueProgress in the same
        /// pass.
        /// </summary>
        private int? _missingAchievementId;
        /// <summary>
        /// Level recorded at subscription. Refresh compares against it to detect a finished
        /// upgrade.
        /// </summary>
        private int _lastFixedLevel;

        /// <summary>
        /// Every call clears the slot occupant and resets the mode to Full. The four-argument
        /// overload relies on this and then overrides them.
        /// </summary>
        public void Set(UserRef<SceneObject> objectRef, int? slotId = null)
        {
            _sceneObjectRef = objectRef;
            _slotId = slotId;
            _isUpgradeObjectControlDirty = true;
            _currentRobotRef.Reset();
            BuildingModeId.Set((int)BuildingInfoContext.BuildingInfoMode.Full);
            MarkAsDirtyAndResubscribe();
        }

        public void Set(UserRef<SceneObject> objectRef, int? slotId, UserRef<SceneObject> currentRobotRef,
            BuildingInfoContext.BuildingInfoMode mode)
        {
            Set(objectRef, slotId);
            BuildingModeId.Set((int)mode);
            // A null occupant leaves the reference as cleared by the call above.
            if (!currentRobotRef.IsNull)
                _currentRobotRef = currentRobotRef;
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (_sceneObjectRef.IsNull)
                return;

            var sceneObject = _sceneObjectRef.Get(user);

            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnTypeChanged);
            Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved);
            Subscriber.Enable(sceneObject.Buyable.OnChanged);
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnConstructionFinished);
            _lastFixedLevel = sceneObject.Level;

            // Removing the handler before SetUpgradeObject can add it again keeps the handler
            // registered at most once when Subscribe runs again.
            if (_isUpgradeObjectControlDirty)
                UpgradeObject.OnSceneObjectConstructionStarted -= UpgradeObject_OnSceneObjectChanged;

            SetUpgradeObject(sceneObject);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_sceneObjectRef.IsNull)
                return;

            var so = _sceneObjectRef.Get(user);
            // Outside the building and intro wizards, the form closes when a finished object's
            // level differs from the level recorded at subscription. For example, if it was
            // subscribed at level 3 and an upgrade completes to 4 with InProgress false, then 4 !=
            // 3 and the form closes. While construction is running, InProgress keeps the form
            // open.
            if (!AppViewModel.MainScene.Context.Wizard.Utils.BuildingWizardActive && !AppViewModel.MainScene.Context.Wizard.Utils.IntroWizardActive)
            {
                if (!so.InProgress && so.Level != _lastFixedLevel)
                {
                    AppViewModel.Forms.Close();
                    return;
                }                
            }

            // Must run before SetStateDependentInfo, which reads the _missingAchievementId that
            // this call writes.
            Model.Common.Misc.BuildingInfoHelper.BuildingStateType buildingName = Model.Common.Misc.BuildingInfoHelper.GetBuildingStateType(user,so,out _missingAchievementId);
            var buildingInfo = so.Type.BuildingInfo;
            var battleFunctionalType = Model.Common.Misc.BuildingInfoHelper.GetBuildingFunctionalType(so);
            var buildingInfoContextMode = (BuildingInfoContext.BuildingInfoMode)BuildingModeId.Value;
            var levelInfo = buildingInfo.GetLevelInfo(Model.Common.Misc.BuildingInfoHelper.GetBuildingLevel(so));

           
            var buildingConstructionInfo = Model.Common.Misc.BuildingInfoHelper.GetConstructionInfoType(so, buildingName, buildingInfoContextMode);

            SetStateDependentInfo(user, so, buildingName);

            Characteristics.Set(user, _sceneObjectRef, buildingName);
            ConstructionInfoTypeId.Set((int)buildingConstructionInfo);
            BuildingStateTypeId.Set((int)buildingName);

            DefenceButtonsVisibility.Set(Model.Common.Misc.BuildingInfoHelper.GetDefenceButtonsVisibility(so, buildingInfo, buildingName));

            Description.SetDescriptionInfo(user, so);

            if (battleFunctionalType == Model.Common.Misc.BuildingInfoHelper.BuildingFunctionType.Defense)
                DefenseBuildingControlls.Set(user, so);

            // Battle parameters need a defence building, bonus points at the shown level and a
            // troop type.
            var showBattleParameters = battleFunctionalType == Model.Common.Misc.BuildingInfoHelper.BuildingFunctionType.Defense &&
            levelInfo.DefenceBonusPoints != null && Model.Common.Misc.BuildingInfoHelper.GetTroopTypeId(so, buildingInfo) != null;

            BattleParametersVisibility.Set(showBattleParameters);

            if (showBattleParameters)
                SetDefenseBonusPoint(user, buildingInfo, so);
        }

        private void SetStateDependentInfo(UserReadContext user, SceneObject sceneObject, Model.Common.Misc.BuildingInfoHelper.BuildingStateType buildingStateType)
        {
            // Locked shows the required objects. LockedRequireAchievement shows the statue
            // progress and the price. Unlocked and Build show only the price. Any other state
            // leaves these child contexts as they were.
            switch (buildingStateType)
            {
                case Model.Common.Misc.BuildingInfoHelper.BuildingStateType.Locked:
                    RequiredObjects.Set(sceneObject);
                    break;
                case Model.Common.Misc.BuildingInfoHelper.BuildingStateType.LockedRequireAchievement:
                    SetStatueProgress(user, sceneObject, buildingStateType);
                    SaleInfo.Set(user, sceneObject, _currentRobotRef);
                    break;
                case Model.Common.Misc.BuildingInfoHelper.BuildingStateType.Unlocked:
                case Model.Common.Misc.BuildingInfoHelper.BuildingStateType.Build:
                    SaleInfo.Set(user, sceneObject, _currentRobotRef);
                    break;
            }
        }

        private void SetDefenseBonusPoint(UserReadContext user, BuildingTypeInfo buildingInfo, SceneObject sceneObject)
        {
            var troopTypeId = Model.Common.Misc.BuildingInfoHelper.GetTroopTypeId(sceneObject, buildingInfo);
            if (troopTypeId == null)
                return;
            var troopType = StaticData.GetObjectType(troopTypeId.Value);

            // The troop type's parameters are shown as the player's own troops.
            BattleParameters.Set(user, troopType, 0, UnitInfoContext.UnitSource.Default, TroopsOwnerType.Own);
        }

        private void SetStatueProgress(UserReadContext user, SceneObject sceneObject,
            Model.Common.Misc.BuildingInfoHelper.BuildingStateType buildingState)
        {
            bool achievementCompleted = false;
            bool isDecoration = sceneObject.Type.BuildingInfo.GroupId == BuildingGroupId.DecorForLand;
            var needCheckAchievementStatus = buildingState == Model.Common.Misc.BuildingInfoHelper.BuildingStateType.LockedRequireAchievement;

            // Progress only applies to land decorations that are locked by a known achievement.
            if (needCheckAchievementStatus && _missingAchievementId != null && isDecoration)
            {
                var achievementState = user.Quests.GetStateByPrototype(_missingAchievementId.Value);
                // A missing quest state returns before the visibility is set, so
                // AchievementProgressVisibility keeps its previous value.
                if (achievementState == null)
                    return;
                achievementCompleted = achievementState.StateId == QuestStateId.Completed;
                if (!achievementCompleted)
                    StatueProgress.Set(user, achievementState);
            }
            // Visible for a land decoration in LockedRequireAchievement whose achievement is not
            // completed. With no missing achievement id, achievementCompleted stays false, so the
            // progress is still shown.
            AchievementProgressVisibility.Set(isDecoration && !achievementCompleted
                && needCheckAchievementStatus);
        }

        private void SetUpgradeObject(SceneObject so)
        {
            // An object that is neither built nor under construction gets the construct control
            // and the construction-started handler; any other object gets the upgrade control.
            // Both branches do nothing unless the dirty flag is raised.
            if (!so.IsBuilt && !so.InProgress)
            {
                if (!_isUpgradeObjectControlDirty)
                    return;
                UpgradeObject.OnSceneObjectConstructionStarted += UpgradeObject_OnSceneObjectChanged;

                UpgradeObject.SetSceneObjectForContruct(so.Type, _slotId, _currentRobotRef);
            }
            else
            {
                if (!_isUpgradeObjectControlDirty)
                    return;
                UpgradeObject.SetSceneObjectForUpgrade(_sceneObjectRef);
            }
        }

        /// <summary>
        /// Raised when construction starts from the upgrade control. It points the reference at the
        /// object passed in, reconfigures the control for it and resubscribes to that object's
        /// events.
        /// </summary>
        private void UpgradeObject_OnSceneObjectChanged(UserReadContext user, SceneObject so)
        {
            _sceneObjectRef.Set(user, so);
            SetUpgradeObject(so);
            MarkAsDirtyAndResubscribe();
        }
    }
}
