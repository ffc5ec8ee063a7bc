/*
 * Guides the player through a quest that is completed by a drawing or technology. It tracks which
 * form should open next, reacts to form, sector and global-map events, and turns each WizardStep
 * into popup parameters plus a UI-manager step. SetQuestState stores the quest and parks at
 * QuestInfo. SetWizardInitialStep switches to SectorBuilding and expects ScientificCenterForm, and
 * form opens then advance through TechTree and Drawing. A form opened out of order, an unexpected
 * close or entering the global map calls DisableWizard, which resets the state, points
 * ExpectedForm at QuestInfoForm and raises OnFinished. Quest-list changes re-apply the current
 * step until the quest is completed.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Popups;
using System;
using System.Linq;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard {
    public class BuyDrawingWizardContext : BaseWizardContext {
        /// <summary>
        /// Root state of the last opened TechInfoForm; it is read only to resolve which building
        /// that form is showing.
        /// </summary>
        TechInfoContext.State _formState;

        public BuyDrawingWizardContext()
        {
            // ResetWizard is sealed, so calling it from the constructor always runs this class's
            // version.
            ResetWizard();
        }

        public override void SetQuestState(UserRef<QuestState> questState)
        {
            // A completed quest ends the wizard at once without storing it. Otherwise only
            // Completions[0] is read: its drawing picks the technology id stored in TypeId, and
            // when it has no drawing, TypeId keeps its previous value.
            var state = GetQuestState(questState);
            if (state.StateId == QuestStateId.Completed) {
                DisableWizard();
                return;
            }
            State = questState;
            if (state.Completions[0].ByDrawingOrTechnology != null) {
                TypeId = StaticData.GetTechnologyForDrawing(state.Completions[0].ByDrawingOrTechnology.DrawingId).Id;
            }
            ScrollIndex = 4;
            // Step is only stored here; its popup appears when ScheduleStep next runs, through
            // Refresh or SetWizardStep.
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Only the bulk StatesChanged event is watched, so Refresh runs whenever the quest
            // list changes.
            Subscriber.Enable(user.Quests.StatesChanged);
        }

        private void DisableWizard()
        {
            // ResetWizard does not touch ExpectedForm, so it is set here after the reset, and
            // OnFinished is raised last, once the state is cleared.
            ResetWizard();
            ExpectedForm = FormType.QuestInfoForm;
            if (OnFinished != null) OnFinished();
        }

        protected override void Refresh(UserReadContext user)
        {
            // While the quest is open, the current step is re-applied. Once it is completed, the
            // wizard popup closes and Step becomes SectorNavigationQuests, the one step the
            // TechInfoForm-close and sector handlers accept.
            if (GetQuestState(user).StateId != QuestStateId.Completed) {
                this.ScheduleStep();
            }
            else {
                AppViewModel.Popups.Close(PopupType.WizardPopup);
                Step = WizardStep.SectorNavigationQuests;
            }
        }

        public sealed override void ResetWizard()
        {
            TypeId = 0;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            LastOpenedForm = FormType.None;
            LastClosedForm = FormType.None;
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // An open of any form other than ExpectedForm ends the wizard. Close events skip this
            // check and are judged per form below.
            if (state.IsOpened && state.Type != ExpectedForm) {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.ScientificCenterForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.ScientificCenterForm;
                        // Once the scientific center is open, the next form must be TechInfoForm,
                        // and the popup moves on to the tech tree.
                        ExpectedForm = FormType.TechInfoForm;
                        this.SetWizardStep(WizardStep.TechTree);
                    }
                    else
                    {
                        LastClosedForm = FormType.ScientificCenterForm;
                    }
                    break;
                
                case FormType.TechInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.TechInfoForm;
                        _formState = state.GetRootContextState() as TechInfoContext.State;
                        // Only a TechInfoContext root state is checked; any other root state
                        // leaves the step unchanged.
                        if (_formState != null) {
                            SceneObject building;

                            // The read context is disposed right after the lookup; only the
                            // resolved SceneObject is used afterwards.
                            using (UserReadContext readUser = AppModel.ReadUser()) {
                                building = _formState.SceneObjectRef.Get(readUser);
                            }

                            // The building shown must match the quest's drawing: its TypeId has to
                            // equal DrawingId minus 100. For example, a DrawingId of 150 accepts
                            // only TypeId 50, and any other building ends the wizard.
                            if (building.TypeId != GetQuestState(State).Completions[0].ByDrawingOrTechnology.DrawingId - 100) {
                                DisableWizard();
                                return;
                            }
                            this.SetWizardStep(WizardStep.Drawing);
                        }
                    }
                    else
                    {
                        // Closing tech info is accepted only after Refresh has set
                        // SectorNavigationQuests on completion; a close at any other step ends the
                        // wizard.
                        if (Step != WizardStep.SectorNavigationQuests) {
                            DisableWizard();
                            return;
                        }
                        LastClosedForm = FormType.TechInfoForm;
                    }
                    break;

                case FormType.QuestInfoForm:

                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.QuestInfoForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.QuestInfoForm;
                        // Closing quest info continues only at SectorBuilding, the step
                        // SetWizardInitialStep sets. Re-applying that step moves the camera to the
                        // scientific center.
                        if (Step != WizardStep.SectorBuilding) {
                            DisableWizard();
                        }
                        else {
                            SetWizardStep(WizardStep.SectorBuilding);
                        }
                    }
                    break;
            }
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Entering the sector view re-applies SectorNavigationQuests, keeps SectorBuilding as
            // it is and ends the wizard at any other step; leaving the sector (mode false) does
            // nothing.
            if (mode) {
                if (Step == WizardStep.SectorNavigationQuests)
                    this.SetWizardStep(WizardStep.SectorNavigationQuests);
                if (Step != WizardStep.SectorBuilding && Step != WizardStep.SectorNavigationQuests)
                    DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        public override void SetWizardStep(WizardStep step)
        {
            // Step changes first so that ScheduleStep applies the popup for the new step right
            // away.
            Step = step;
            ScheduleStep();
        }
        
        private void ScheduleStep()
        {
            // Steps without a case here, such as None, leave the popup unchanged.
            switch (Step)
            {
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorBuilding:
                    SetSectorStep();
                    break;
                case WizardStep.TechTree:
                    SetTechTreeStep();
                    break;
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.Drawing:
                    SetDrawingStep();
                    break;
                    case WizardStep.ScientificCenterInfoTab:
                        SetScientificCenterInfoTabStep();
                        break;
            }
        }

        public override void SetWizardInitialStep()
        {
            // Only prepares the state; ScheduleStep is not called, so the camera move to the
            // scientific center waits until the step is next applied.
            Parameters = new PopupParams { Text = string.Empty };
            ExpectedForm = FormType.ScientificCenterForm;
            Step = WizardStep.SectorBuilding;
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorStep()
        {
            // Shows an empty-text popup, then moves the sector camera to the first building
            // returned by GetBuildings(127, 0). If none is found, the camera stays put.
            Parameters = new PopupParams { Text = string.Empty };
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
            
            SceneObject scientificCenterBuilding;

            using (var readUser = AppModel.ReadUser()) {
                scientificCenterBuilding = readUser.Sector.GetBuildings(127, 0).FirstOrDefault();
            }

            if (scientificCenterBuilding != null) {
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(scientificCenterBuilding.Id);
            }
        }

        private void SetTechTreeStep()
        {
            // TechTree and Drawing build the same parameters and both expect TechInfoForm; they
            // differ only in the step handed to the UI manager.
            Parameters = new PopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top
            };
            ExpectedForm = FormType.TechInfoForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TechTree);
        }

        private void SetDrawingStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top
            };
            ExpectedForm = FormType.TechInfoForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.Drawing);
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetScientificCenterInfoTabStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ScientificCenterInfoTab);
        }
    }
}
