/*
 * Guides a collect-resources quest. It picks a target resource building when the quest is set,
 * moves the sector camera to it at SectorBuilding, and switches to the quests popup once the quest
 * is completed. Form events accept only QuestsForm and QuestInfoForm. Closing quest info outside
 * SectorBuilding, opening an unexpected form or entering the global map ends the wizard. If the
 * wizard utilities find no target building, the wizard ends while the quest is being set.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Popups;
using System;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard {
    public class CollectResourcesWizardContext : BaseWizardContext {
        /// <summary>
        /// Id of the building chosen in SetQuestState; null when none was found, which ends the
        /// wizard.
        /// </summary>
        long? _targetBuildingId;

        public CollectResourcesWizardContext()
        {
            ResetWizard();
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A completed quest ends the wizard before any building is looked up.
            if (GetQuestState(state).StateId == QuestStateId.Completed) {
                DisableWizard();
                return;
            }
            State = state;
            TypeId = -1;
            using (var readUser = AppModel.ReadUser()) {
                // The target is chosen once, and the stored id is reused on every later sector
                // entry at SectorBuilding.
                _targetBuildingId = AppViewModel.MainScene.Context.Wizard.Utils.GetTargetResourceBuilding(readUser);
                if (_targetBuildingId != null) {
                    readUser.Dispose();
                    SetWizardStep(WizardStep.QuestInfo);
                }
                else {
                    DisableWizard();
                }

            }
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // State may be unset before SetQuestState; the quest is then not read and the current
            // step is re-applied.
            QuestState state = !State.IsNull ? GetQuestState(user) : null;

            if (!State.IsNull && state.StateId == QuestStateId.Completed)
            {
                // On completion, the quests step is stored and an empty-text popup refreshed; the
                // quests arrow itself appears only when ScheduleStep next runs.
                Step = WizardStep.SectorNavigationQuests;
                Parameters = new PopupParams { Text = string.Empty };
                AppViewModel.MainScene.Context.Wizard.RefreshPopup();
            }
            else
            {
                this.ScheduleStep();
            }
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only sector entry at SectorBuilding acts: the camera moves to the target building.
            // Other steps are left alone here, unlike in the other wizards.
            if (!mode) return;

            if (Step == WizardStep.SectorBuilding)
            {
                if (_targetBuildingId != null)
                {
                    // The null check above guarantees a value for the cast.
                    AppViewModel.MainScene.Context.Sector.MoveToBuilding((long) _targetBuildingId);
                }
                else
                {
                    DisableWizard();
                    return;
                }
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm) {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened) {
                        LastOpenedForm = FormType.QuestsForm;
                    }
                    else { 
                        LastClosedForm = FormType.QuestsForm;
                    }
                    break;

                case FormType.QuestInfoForm:
                    if (state.IsOpened) {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else {
                        // Closing quest info continues only at SectorBuilding, the step set by
                        // SetWizardInitialStep, and RefreshWizard then marks the context dirty.
                        if (Step != WizardStep.SectorBuilding) {
                            DisableWizard();
                            return;
                        }

                        AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        public sealed override void ResetWizard()
        {
            // A reset sets both SlotId and TypeId to -1 and expects QuestInfoForm again.
            SlotId = -1;
            TypeId = -1;
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            ResetWizard();
            if (OnFinished != null) OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        public override void SetWizardInitialStep()
        {
            Parameters = new PopupParams { Text = string.Empty };
            // With ExpectedForm None, opening any form while at SectorBuilding fails the check in
            // RefreshByFormsState and ends the wizard.
            ExpectedForm = FormType.None;
            Step = WizardStep.SectorBuilding;
        }

        private void ScheduleStep()
        {
            // Only QuestInfo and SectorNavigationQuests have popups; SectorBuilding is handled by
            // RefreshBySectorState instead.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Top, Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }
        
        private void SetQuestsStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true, NavArrowType = WizardPopupContext.ArrowType.Right, Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }
    }
}
