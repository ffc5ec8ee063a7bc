/*
 * Quest info view model for building quests. Set stores the scene object and picks the
 * single-building or several-buildings progress text. Initialize wraps the required construction
 * object in a UserRef, and each Refresh reads it again to update the level and the progress
 * context. Refresh then decides whether progress is hidden and runs CheckForComplition, which
 * switches the reward button and shows the outro on completion.
 */
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Quests;

namespace Assets.ViewModel.Forms.Questinfo
{
    public class BuildingQuestContext : QuestBaseContext
    {
        #region Values
        public readonly QuestProgressContext UpgradeContext = new QuestProgressContext();
        public readonly IntProperty Level = new IntProperty();
        #endregion

        #region Initialization

        public void Set(UserReadContext user, SceneObject obj, UserRef<QuestState> questState, Quest quest)
        {
            BaseSet(obj, questState, quest);
            ShowQuestActions.Set(true);
            // Set stores the object directly. Initialize later replaces the reference that Refresh
            // actually reads.
            RequiredObj = obj;
            if (obj != null)
            {
                var state = CurrentQuestState.Get(user);
                var completion = state.Completions[0];

                // Reads ByBuilding on the first completion whenever an object is given.
                ProgressText.Set(completion.ByBuilding.CountRequired == 1
                    ? Localizer.Instance.Localize("forms-questInfo-singleBuildingProgress")
                    : Localizer.Instance.Localize("forms-questInfo-fewBuildingsProgress"));
            }
        }

        protected override void Initialize(UserReadContext user)
        {
            // Refresh reads RequiredObj through this reference, so Initialize must run before it.
            RequiredObjRef = new UserRef<SceneObject>(user, RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, CurrentQuestState));

        }

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);
            var state = CurrentQuestState.Get(user);
            RequiredObj = RequiredObjRef.Get(user);
            Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(RequiredObj));

            UpgradeContext.Set(CurrentQuestState);
            UpgradeContext.SetRequiredObject(new UserRef<SceneObject>(user, RequiredObj));

            // Progress is hidden for a single required building that either has no construction
            // time at level 1 or is already completed. It is also hidden when the required level
            // is not exactly one above the object's level: required 3 against current 1 gives 2,
            // so progress is hidden.
            var hideProgress = RequiredObj != null && state.Completions[0].ByBuilding.CountRequired == 1 && 
                (RequiredObj.Type.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(1).ConstructionSeconds == 0 || state.StateId == QuestStateId.Completed) ||
                RequiredObj != null && state.Completions[0].ByBuilding.Level - RequiredObj.Level != 1;
            ShowProgress.Set(!hideProgress);

            CheckForComplition(user, state.StateId);
        }
        #endregion

        #region Updates

        /// <summary>
        /// Works when mission is done, sets proper field
        /// </summary>
        public override void CheckForComplition(UserReadContext user, QuestStateId stateId)
        {
            base.CheckForComplition(user, stateId);
            // Any state other than Completed shows the start button.
            if (stateId != QuestStateId.Completed)
            {
                RewardButtonStateIndex.Set(RewardButtonState.ShowStart);
            }
            else
            {
                RewardButtonStateIndex.Set(RewardButtonState.ShowSuccessful);
                Completed.Set(true);
                DescriptionText.Set(CurrentQuest.OutroText ?? string.Empty);
                ShowDescriptionText.Set(!string.IsNullOrEmpty(DescriptionText));
            }
        }
        #endregion
    }
}
