/*
 * Guides the player through a bunker quest that either moves troops into the bunker or brings them
 * back, chosen by whether the quest's prototype id is 200171. After quest info, the initial step
 * moves the camera to the first matching building and expects the bunker form. Opening that form
 * shows the send or return step and then expects the troops sending form. That form's select-all
 * step checks the troop count before moving on to the send step. Form, sector and global-map
 * events either move ExpectedForm and Step forward or end the wizard through DisableWizard.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Controls.Wizard
{
    public class BunkerWizardContext : BaseWizardContext
    {
        /// <summary>
        /// True for the send-to-bunker variant. It picks between the send and return steps and
        /// decides whether the sending form's order is checked.
        /// </summary>
        private Boolean _isTroopsSendQuest;

        public BunkerWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A completed quest ends the wizard without storing State or the variant flag.
            QuestState questState = GetQuestState(state);
            if (questState.StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = state;
            TypeId = -1;
            _isTroopsSendQuest = questState.PrototypeId == 200171;
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {

            // On completion the popup text is cleared at once and the step becomes the quests
            // pointer, which RefreshBySectorState shows once no form chain is open.
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                Step = WizardStep.SectorNavigationQuests;

                Parameters = new PopupParams
                {
                    Text = String.Empty
                };

                AppViewModel.MainScene.Context.Wizard.RefreshPopup();

                return;
            }

            // Any other refresh reschedules the current step. On SectorBuilding this moves the
            // camera to the building again.
            ScheduleStep();
        }

        protected override void RefreshBySectorState(Boolean mode)
        {
            if (!mode) return;
            // Showing the quests pointer sets ExpectedForm to None, so any form of another type
            // that opens afterwards ends the wizard. SectorBuilding keeps the wizard, and every
            // other step ends it.
            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None;
            }
            else if (Step != WizardStep.SectorBuilding)
                DisableWizard();
        }

        protected override void RefreshByGlobalMapState(Boolean mode)
        {
            if (mode)
                DisableWizard();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            // Only the form in ExpectedForm may open. Each accepted case below moves ExpectedForm
            // on to the next form in the chain.
            if (state.IsOpened && state.Type != ExpectedForm)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.QuestsForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestsForm;
                    else
                        LastClosedForm = FormType.QuestsForm;
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened)
                        LastOpenedForm = FormType.QuestInfoForm;
                    else
                    {
                        LastClosedForm = FormType.QuestInfoForm;
                        // Closing quest info keeps the wizard only on SectorBuilding, which
                        // SetWizardInitialStep sets, and re-runs that step to move the camera. On
                        // any other step the wizard ends.
                        if (Step != WizardStep.SectorBuilding)
                            DisableWizard();
                        else
                            SetWizardStep(WizardStep.SectorBuilding);
                    }
                    break;
                case FormType.BunkerForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.BunkerForm;
                        // The step shown on the bunker form depends on the quest variant. From
                        // here, only the troops sending form may open.
                        SetWizardStep(_isTroopsSendQuest ? WizardStep.BunkerSendTroops : WizardStep.BunkerReturnTroops);
                        ExpectedForm = FormType.TroopsSendingForm;
                    }
                    else
                        LastClosedForm = FormType.BunkerForm;
                    break;
                case FormType.TroopsSendingForm:
                    if (state.IsOpened)
                    {
                        TroopsSendingContext.State contextState = state.GetRootContextState() as TroopsSendingContext.State;
                        // For the return variant, the sending form must carry a Return order or
                        // the wizard ends. The send variant, or a form whose root state is not a
                        // TroopsSendingContext.State, skips this check.
                        if (contextState != null && !_isTroopsSendQuest && contextState.OrderId != TroopsOrderId.Return)
                        {
                            DisableWizard();
                            return;
                        }
                        LastOpenedForm = FormType.TroopsSendingForm;
                        SetWizardStep(WizardStep.TroopsSendFormSelectAllTroops);
                        ExpectedForm = FormType.TroopsSendingForm;
                    }
                    else
                    {
                        LastClosedForm = FormType.TroopsSendingForm;
                        // After the sending form closes, only the command center may open without
                        // ending the wizard.
                        ExpectedForm = FormType.CommandCenter;
                    }
                    break;
            }
        }

        /// <summary>
        /// Queues a Refresh, which reschedules the current step or switches to the quests pointer
        /// if the quest is done.
        /// </summary>
        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Resets ExpectedForm to the quest info form, then calls OnFinished if a handler is
        /// attached. Step is left unchanged.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;

            if (OnFinished != null)
                OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// Sets the step without scheduling it. The popup and camera move run when quest info
        /// closes or on the next Refresh.
        /// </summary>
        public override void SetWizardInitialStep()
        {
            Parameters = new PopupParams {Text = String.Empty};
            ExpectedForm = FormType.BunkerForm;
            Step = WizardStep.SectorBuilding;
        }

        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestInfo:
                    SetQuestInfoStep();
                    break;
                case WizardStep.SectorBuilding:
                    SetSectorStep();
                    break;
                case WizardStep.BunkerSendTroops:
                    SetBunkerSendTroopsStep();
                    break;
                case WizardStep.BunkerReturnTroops:
                    SetBunkerReturnTroopsStep();
                    break;
                case WizardStep.BunkerInfoTab:
                    SetBunkerInfoTabStep();
                    break;
                case WizardStep.TroopsSendFormSelectAllTroops:
                    SetTroopsSendFormSelectAllTroopsStep();
                    break;
                case WizardStep.TroopsSendFormSendTroops:
                    SetTroopsSendFormSendTroopsStep();
                    break;
            }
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

            // The popup is refreshed with empty text before the camera moves.
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();


            SceneObject sceneObject = null;

            using (UserReadContext user = AppModel.ReadUser())
            {
                // Only the first building returned by GetBuildings(150, 0) is used. The read
                // context is closed before the camera call, and with no such building the camera
                // stays where it is.
                sceneObject = user.Sector.GetBuildings(150, 0).FirstOrDefault();
            }

            if (sceneObject != null)
            {
                AppViewModel.MainScene.Context.Sector.MoveToBuilding(sceneObject.Id);
            }
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Right,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }


        private void SetBunkerInfoTabStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Left,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BunkerInfoTab);
        }

        private void SetBunkerSendTroopsStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BunkerSendTroops);
        }

        private void SetBunkerReturnTroopsStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BunkerReturnTroops);
        }
        
        private void SetTroopsSendFormSelectAllTroopsStep()
        {
            Parameters = new PopupParams
                {
                    WizardCallback = () => 
                    {
                    var questState = GetQuestState(State);
                    CheckTroops(questState.PrototypeId == 200171);
                    },
                    EnableSelectionArea = true,
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSelectAllTroops);
        }
        /// <summary>
        /// toBunker picks what is counted: the capacity of the player's troops for the send
        /// variant, otherwise the troops now in the bunker. A count of 0 leaves nothing to move and
        /// ends the wizard; for example, the return variant with an empty bunker ends at once. Any
        /// other count advances to the send step.
        /// </summary>
        private void CheckTroops(bool toBunker)
        {
            using (var sourceReader = AppModel.ReadUser())
            {
                Int64 troopsAmount = toBunker ? sourceReader.Troops.Get().Capacity() : sourceReader.Units.GetTroopsInBunkerAmount();
                sourceReader.Dispose();

                if (troopsAmount != 0)
                    SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                else
                    DisableWizard();
            }
        }

        private void SetTroopsSendFormSendTroopsStep()
        {
            Parameters = new PopupParams
                {
                    ShowNavigation = true,
                    NavArrowType = WizardPopupContext.ArrowType.Top,
                    Text = String.Empty
                };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSendTroops);
        }
    }
}
