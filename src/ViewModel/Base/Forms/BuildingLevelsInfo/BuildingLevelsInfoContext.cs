using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Logging;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
    /// <summary>
    /// Form context that lists one row per upgrade level of a functional or defensive building,
    /// picking the row context type from the building's kind.
    /// </summary>
    public class BuildingLevelsInfoContext : FormContext<BuildingLevelsInfoContext.State>
    {
        public class State
        {
            public string TitleText;
            public UserRef<SceneObject> SceneObjectRef;
        }

        private UserRef<SceneObject> _sceneObjectRef;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public readonly IntProperty DescriptionTypeId = new IntProperty();
        public readonly ResourcesContext Resource = new ResourcesContext();
        public readonly StringProperty BonusName = new StringProperty();
        public readonly ContextList<BuildingLevelInfoItemContext> LevelsInfo = new ContextList<BuildingLevelInfoItemContext>();

        public BuildingLevelsInfoContext()
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Every failed check is logged and aborts without subscribing, so an invalid state
            // never reaches the scene object dereference below.
            if (!ValidateState(user))
                return;
            _sceneObjectRef = CurrentState.SceneObjectRef;
            SceneObject sceneObject = _sceneObjectRef.Get(user);
            // Re-runs Refresh whenever the building's level changes, so rows and bonus name track
            // the current level.
            Subscriber.Enable(sceneObject.ConstructionInfo.Constructable.OnLevelChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!ValidateState(user))
                return;
            _sceneObjectRef = CurrentState.SceneObjectRef;
            SceneObject sceneObject = _sceneObjectRef.Get(user);

            BuildingInfoHelper.BuildingStateType buildingStateType = BuildingInfoHelper.GetBuildingStateType(user, sceneObject, out _);
            BuildingInfoHelper.BuildingDescriptionType buildingDescriptionType = BuildingInfoHelper.GetBuildingDescriptionType(
                sceneObject, sceneObject.MaxLevel, false, BuildingInfoHelper.BuildingBonusType.CurrentLevel, buildingStateType);
            // Set before GetLevelsInfo runs, because each row copies DescriptionTypeId.Value when
            // the sequence is enumerated.
            DescriptionTypeId.Set((int) buildingDescriptionType);
            TitleText.Set(CurrentState.TitleText);
            
            Action<UserReadContext, ContextList<BuildingLevelInfoItemContext>.SetterAs<BuildingLevelInfoItemContext.State>> levelInfoSetter =
                GetLevelInfoSetter(sceneObject);
            // Null when a military building has a slot kind other than standard or hospital; then
            // the list and bonus name are left as they were.
            if (levelInfoSetter != null)
            {
                levelInfoSetter(user, LevelsInfo.GetSetter(GetLevelsInfo(sceneObject)));
                // The first row is level 1, so BonusName shows the bonus of level 1, not the
                // building's current level.
                BuildingLevelInfoItemContext levelInfoContext = LevelsInfo.List.FirstOrDefault();
                if (levelInfoContext != null)
                    BonusName.Set(levelInfoContext.Bonuses.CurrLevelBonus.Name);
            }
        }

        private Action<UserReadContext, ContextList<BuildingLevelInfoItemContext>.SetterAs<BuildingLevelInfoItemContext.State>> GetLevelInfoSetter(SceneObject sceneObject)
        {
            Action<UserReadContext, ContextList<BuildingLevelInfoItemContext>.SetterAs<BuildingLevelInfoItemContext.State>> levelInfoSetter = null;

            BuildingTypeInfo info = sceneObject.Type.BuildingInfo;
            if (info.IsMine)
                levelInfoSetter = (user, s) => s.Set<MineLevelInfoItemContext>(user);
            else if (info.IsMilitary)
            {
                // A missing slot kind is treated the same as a standard slot.
                if (info.SlotKind == null || info.SlotKind == SlotKindId.Standard)
                    levelInfoSetter = (user, s) => s.Set<TroopsProductionLevelInfoItemContext>(user);
                else if (info.SlotKind == SlotKindId.Hospital)
                    levelInfoSetter = (user, s) => s.Set<HospitalLevelInfoItemContext>(user);
            }
            else
                levelInfoSetter = (user, s) => s.Set<BuildingLevelInfoItemContext>(user);

            return levelInfoSetter;
        }

        private IEnumerable<BuildingLevelInfoItemContext.State> GetLevelsInfo(SceneObject sceneObject)
        {
            // Levels are 1-based and inclusive; MaxLevel 5 yields rows 1 through 5.
            for (int i = 1; i <= sceneObject.MaxLevel; i++)
            {
                BuildingLevelInfoItemContext.State itemState = new BuildingLevelInfoItemContext.State();
                itemState.SceneObject = sceneObject;
                itemState.Level = i;
                itemState.DescriptionTypeId = DescriptionTypeId.Value;
                yield return itemState;
            }
        }

        /// <summary>
        /// Rejects null state, null reference, non-building or single-level objects, non-functional
        /// non-defensive buildings and an empty title, in that order.
        /// </summary>
        private bool ValidateState(UserReadContext user)
        {
            if (CurrentState == null)
            {
                Log.Error("Current State is NULL!");
                return false;
            }
            if (CurrentState.SceneObjectRef.IsNull)
            {
                Log.Error("SceneObject is NULL!");
                return false;
            }


            SceneObject sceneObject = CurrentState.SceneObjectRef.Get(user);
            // MaxLevel 1 means nothing to upgrade, so the panel refuses it.
            if (!sceneObject.IsBuilding || sceneObject.MaxLevel == 1)
            {
                Log.Error("Context using only for upgradable buildings!");
                return false;
            }

            if (!sceneObject.Type.BuildingInfo.IsFunctional && !sceneObject.Type.BuildingInfo.IsDefensive)
            {
                Log.Error("Context using only for functional or defensive buildings!");
                return false;
            }

            if (String.IsNullOrEmpty(CurrentState.TitleText))
            {
                Log.Error("TitleText is empty!");
                return false;
            }
            return true;
        }
    }
}
