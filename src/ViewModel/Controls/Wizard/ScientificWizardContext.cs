/*
 * Guides the player toward researching the technology a quest asks for, passing through quest
 * info, the scientific center, the tech tree and that technology's info form. SetQuestState
 * refuses to start while CheckTechnologyInProgress reports true or the quest is Completed.
 * Otherwise it records the target technology's SotId in TypeId. Step holds the current stage, and
 * SetWizardStep and Refresh pass it to ScheduleStep, which builds popup Parameters and either
 * hands the step to the shared UImanager or refreshes the popup. RefreshByFormsState advances the
 * flow as forms open and close, and ExpectedForm names the single form that may open next.
 * DisableWizard clears the step fields and raises OnFinished.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class ScientificWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Root state of the most recently opened tech info form. It is null when that state is not
        /// a TechInfoContext.State.
        /// </summary>
        private TechInfoContext.State _formState;

        /// <summary>
        /// Set by SetQuestState for prototype 200107 and cleared for 200118. It switches the
        /// clickable blocker, full shade and assistant on in the tech tree step.
        /// </summary>
        private bool _firstWizardTechQuest;

        public ScientificWizardContext()
        {
            // ResetWizard is sealed, so this constructor call always runs the reset defined below.
            ResetWizard();
        }

        public override void SetQuestState(UserRef<QuestState> questState)
        {
            // While CheckTechnologyInProgress reports true, the wizard ends before the quest state
            // is even read.
            using (var user = AppModel.ReadUser())
            {
                if (user.Technologies.CheckTechnologyInProgress())
                {
                    DisableWizard();
                    return;
                }
            }
            var state = GetQuestState(questState);

            if (state.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = questState;
            // Only the first completion entry is read. Its ByTechnology.SotId becomes TypeId and
            // is later compared with the scene object of the opened tech info form.
            TypeId = state.Completions[0].ByTechnology.SotId;

            // These two prototypes set the tech tree scroll position and the assistant flag. Any
            // other prototype keeps the earlier ScrollIndex and _firstWizardTechQuest values,
            // because ResetWizard does not touch them.
            if (state.PrototypeId == 200107)
            {
                _firstWizardTechQuest = true;
                ScrollIndex = 4;
            }
            if (state.PrototypeId == 200118)
            {
                _firstWizardTechQuest = false;
                ScrollIndex = 5;
            }

            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep();
        }
     
        private void DisableWizard()
        {
            ResetWizard();
            ExpectedForm = FormType.QuestInfoForm;
            if (OnFinished != null) OnFinished();
        }

        /// <summary>
        /// Clears TypeId, both steps and the form history, but leaves ExpectedForm alone;
        /// DisableWizard sets ExpectedForm separately.
        /// </summary>
        public sealed override void ResetWizard()
        {
            TypeId = 0;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            LastOpenedForm = FormType.None;
            LastClosedForm = FormType.None;
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Any form opening other than ExpectedForm ends the wizard; close events always go on
            // to the switch.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }
            switch (state.Type)
            {
                case FormType.ScientificCenterForm:
                    // Opening the scientific center makes TechInfoForm the next expected form and
                    // schedules the tech tree step.
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.ScientificCenterForm;
                        ExpectedForm = FormType.TechInfoForm;

                        SetWizardStep(WizardStep.TechTree);
                    }
                    else
                    {
                        LastClosedForm = FormType.ScientificCenterForm;

                        // Closing the center after the assistant-only message ends the wizard;
                        // from any other step the close is only recorded.
                        if (Step == WizardStep.TechTreeAssistantOnly)
                            DisableWizard();
                    }

                    break;
                case FormType.TechInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.TechInfoForm;

                        // If the root state is not a TechInfoContext.State, this opening has no
                        // further effect.
                        _formState = state.GetRootContextState() as TechInfoContext.State;
                        if (_formState != null)
                        {
                            Model.Gameplay.Common.SceneObjects.SceneObject sceneObject;
                            using (Model.Gameplay.UserReadContext user = AppModel.ReadUser())
                                sceneObject = _formState.SceneObjectRef.Get(user);
                            // The opened form must show the quest's technology. For example, a
                            // quest SotId of 5 and a scene object TypeId of 5 go on to
                            // OpenedTechInfo, while a TypeId of 7 ends the wizard.
                            if (sceneObject.TypeId != GetQuestState(State).Completions[0].ByTechnology.SotId)
                                DisableWizard();
                            else
                                SetWizardStep(WizardStep.OpenedTechInfo);
                        }
                    }
                    else
                    {
                        // Tech info may close only once Step is SectorNavigationQuests; any other
                        // close ends the wizard.
                        if (Step != WizardStep.SectorNavigationQuests)
                        {
                            DisableWizard();
                            return;
                        }
                        LastClosedForm = FormType.TechInfoForm;
                    }
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestsForm;
                    else LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        LastClosedForm = FormType.QuestInfoForm;
                        // Closing quest info with Step at SectorBuilding, as SetWizardInitialStep
                        // leaves it, re-runs that step to move to the building; any other step
                        // ends the wizard.
                        if (Step != WizardStep.SectorBuilding)
                            DisableWizard();
                        else
                            SetWizardStep(WizardStep.SectorBuilding);
                    }
                    break;
            }
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only entering sector mode while the wizard is Enabled counts here; if the tech tree
            // or the center's info tab was showing, the wizard ends.
            if (!mode || !Enabled)
                return;

            if (Step == WizardStep.TechTree ||  Step == WizardStep.ScientificCenterInfoTab)
                DisableWizard();
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
                DisableWizard();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        private void ScheduleStep()
        {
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
                case WizardStep.OpenedTechInfo:
                    SetTechInfoStep();
                    break;
                case WizardStep.TechInfoBoost:
                    SetTechInfoBoostStep();
                    break;
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.TechTreeAssistantOnly:
                    SetAssistantOnlyStep();
                    break;
                case WizardStep.ScientificCenterInfoTab:
                    SetScientificCenterInfoTabStep();
                    break;
            }
        }

        public override void SetWizardInitialStep()
        {
            // Prepares the sector part with ScientificCenterForm expected and Step at
            // SectorBuilding; the step runs on a later Refresh or when quest info closes.
            Parameters = new PopupParams { Text = String.Empty };

            ExpectedForm = FormType.ScientificCenterForm;
            Step = WizardStep.SectorBuilding;
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorStep()
        {
            Parameters = new PopupParams
            {
                Text = String.Empty
            };
            // After the popup refresh, the first building returned by GetBuildings(127, 0) becomes
            // the move target; when there is none, the sector view is not moved.
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();

            Model.Gameplay.Common.SceneObjects.SceneObject sceneBuilding;
            using (var user = AppModel.ReadUser())
            {
                sceneBuilding = user.Sector.GetBuildings (127, 0).FirstOrDefault();
            }
            if (sceneBuilding != null)
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(sceneBuilding.Id);

        }

        private void SetTechTreeStep()
        {
            // Adds a next button and localized text. The blocker, full shade and assistant appear
            // only when _firstWizardTechQuest is set.
            Parameters = new PopupParams
            {
                ShowClickableBlocker = _firstWizardTechQuest,
                ShowFullShade = _firstWizardTechQuest,
                ShowNavigation = true,
                ShowAssistant = _firstWizardTechQuest,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Model.Common.Localization.Localizer.Instance.Localize("controls-wizardPopup-techTree"),
            };
        }

        private void SetTechInfoStep()
        {
            Parameters = new PopupParams
            {
                WizardCallback = () =>
                {
                    int sotId = GetQuestState(State).Completions[0].ByTechnology.SotId;
                    AppViewModel.MainScene.Context.Wizard.Utils.CheckForResourcesCapacity(sotId);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = String.Empty
            };
  
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.OpenedTechInfo);
        }

        private void SetTechInfoBoostStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TechInfoBoost);
        }

        private void SetQuestsStep()
        {
            // The popup is closed before the new Parameters are set, and Forms.Close runs last.
            // Step is already SectorNavigationQuests at that point, so the resulting tech info
            // close event passes its step check instead of ending the wizard.
            AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
            AppViewModel.Forms.Close();
        }

        private void SetAssistantOnlyStep()
        {
            Parameters = new PopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Model.Common.Localization.Localizer.Instance.Localize("controls-wizardPopup-techTreeAssistantOnly"),
            };

            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetScientificCenterInfoTabStep()
        {
            // The navigation arrow is shown only when PrevStep is TechTree.
            bool allowCloseOnNavButton = PrevStep == WizardStep.TechTree;
            Parameters = new PopupParams
            {
                ShowNavigation = allowCloseOnNavButton,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = String.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ScientificCenterInfoTab);

        }
    }
}
