/*
 * Guides a raid-location quest from its attack button, through the global map, the troop sending
 * form and the attack in progress. For the quest with prototype 200110, it continues on to the
 * military battle report. Quest-state changes arrive in Refresh and screen changes in the
 * RefreshBy* overrides; each moves Step and lets ScheduleStep apply the popup parameters and
 * UImanager step. SetWizardStep saves the old Step in PrevStep, which decides whether leaving the
 * global map ends the guide. ExpectedForm is moved to the next form the player must open, and
 * opening any other form ends the guide via DisableWizard, which raises OnFinished.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Popups;
using System;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class RaidLocationWizardContext : BaseWizardContext
    {
        #region .ctor

        public RaidLocationWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;

            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        #endregion

        /// <summary>
        /// True when the tracked quest's PrototypeId is 200110. It turns on shade, blocker and
        /// assistant in several steps, and on completion sends the guide to the battle report
        /// instead of the sector.
        /// </summary>
        private bool _firstLocationQuest;

        /// <summary>
        /// The first open raid location at the level the guided quest names, for the map to point
        /// at; -1 when there is no quest or no such location.
        /// </summary>
        public long RaidLocationId
        {
            get
            {
                if (State.IsNull)
                    return -1;
                // The user context is read inside using, so it is disposed after the lookup.
                using (var user = Assets.Model.AppModel.ReadUserOrUseCurrent())
                {
                    var completion = GetQuestState(user).Completions.FirstOrDefault(c => c.RaidLocation != null);
                    if (completion == null || user.Raids.Locations == null)
                        return -1;
                    // For example, with a completion naming level 3 and locations {Id 7, level 3,
                    // closed} and {Id 9, level 3, open}, the closed one is skipped and 9 is
                    // returned.
                    var location = user.Raids.Locations.FirstOrDefault(r => r.Level == completion.RaidLocation.RaidLocationLevel && !r.Closed);
                    return location == null ? -1 : location.Id;
                }
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A quest that is already completed ends the guide and is not stored.
            if (GetQuestState(state).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            State = state;
            TypeId = -1;
            _firstLocationQuest = GetQuestState(state).PrototypeId == 200110;
            // Only Step is set here; Refresh applies it through ScheduleStep.
            Step = WizardStep.QuestAttackButton;
        }

        protected override void Refresh(UserReadContext user)
        {
            if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
            {
                // If the quest completes while still on the attack-button step, the guide ends.
                if (Step == WizardStep.QuestAttackButton)
                {
                    DisableWizard();
                }
                else
                {
                    if (_firstLocationQuest)
                    {
                        // The most recent military adviser report is used; without one nothing
                        // changes here, and a later Refresh checks again.
                        var report = user.Messages.GetAdviserReports(AdviserTypeId.Military).LastOrDefault();
                        if(report != null)
                        {
                            AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
                            // The step is set before the form opens, so the BattleResultForm
                            // opening handler sees MilitaryReport and refreshes the popup. When
                            // the attack-in-progress step ran before, ExpectedForm is already
                            // BattleResultForm and the opening is accepted.
                            SetWizardStep(WizardStep.MilitaryReport);
                            AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State() { MessageId = report.Header.Id });
                        }
                    }
                    else
                    {
                        if (LastOpenedForm == FormType.QuestInfoForm && Step == WizardStep.QuestAttackButton)
                        {
                            DisableWizard(); 
                            return;
                        }
                        // Step is assigned directly, so PrevStep keeps its earlier value; the
                        // sector is opened and the quests popup is applied right away.
                        Step = WizardStep.SectorNavigationQuests;
                        AppViewModel.MainScene.OpenSector();
                        ScheduleStep();
                    }
                }
            }
            else
                ScheduleStep();
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        protected override void RefreshByFormsState(Common.Navigation.IFormState state)
        {
            if (state.IsOpened)
            {
                // ExpectedForm starts as QuestInfoForm and is moved on by the steps. The quests
                // step sets it to None, the location attack button to TroopsSendingForm, and the
                // attack in progress to BattleResultForm.
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                    return;
                }
            }
            switch (state.Type)
            {
                case FormType.QuestsForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestsForm;

                            // Opening the quests list while on SectorNavigationQuests ends the
                            // guide.
                            if (Step == WizardStep.SectorNavigationQuests)
                            {
                                DisableWizard();
                            }
                        }
                        else
                        {
                            LastClosedForm = FormType.QuestsForm;
                        }
                    }
                    break;
                case FormType.QuestInfoForm:
                    {
                        if(state.IsOpened)
                        {
                            LastOpenedForm = FormType.QuestInfoForm;
                        }
                        else
                        {
                            // Closing quest info ends the guide, except when Step is GlobalMap,
                            // which RefreshByGlobalMapState sets on entering the map.
                            if (Step != WizardStep.GlobalMap)
                            {
                                DisableWizard();
                                return;
                            }
                            LastClosedForm = FormType.QuestInfoForm;
                        }
                    }
                    break;
                case FormType.TroopsSendingForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.TroopsSendingForm;

                            // Opening the troop form goes directly to TroopsSendFormSendTroops,
                            // and only then accepts this form as expected.
                            SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                            ExpectedForm = FormType.TroopsSendingForm;
                        }
                        else
                        {
                            // Closing the form after the send callback moved to
                            // RaidAttackInProgress keeps the guide and refreshes its popup; any
                            // other close ends it.
                            if (Step == WizardStep.RaidAttackInProgress)
                                AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                            else
                                DisableWizard();

                            LastClosedForm = FormType.TroopsSendingForm;
                        }
                    }
                    break;
                case FormType.BattleResultForm:
                    {
                        if (state.IsOpened)
                        {
                            LastOpenedForm = FormType.BattleResultForm;

                            // Only the report step reacts to the battle result form opening;
                            // closing that form always ends the guide.
                            if (Step == WizardStep.MilitaryReport)
                                AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        }
                        else
                        {
                            DisableWizard();

                            LastClosedForm = FormType.BattleResultForm;
                        }
                    }
                    break;
           
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode)
            {
                // During an attack in progress, entering the map leaves the step and popup alone.
                // Otherwise the guide switches to GlobalMap and builds its popup here, since
                // ScheduleStep has no GlobalMap case. Step is assigned directly, so PrevStep is
                // unchanged.
                if (Step != WizardStep.RaidAttackInProgress)
                {
                    Step = WizardStep.GlobalMap;
                    Parameters = new PopupParams()
                    {
                        ShowClickableBlocker = _firstLocationQuest,
                        ShowFullShade = _firstLocationQuest,
                        ShowNavigation = true,
                        ShowAssistant = _firstLocationQuest,
                        ShowNextButton = true,
                        NavArrowType = WizardPopupContext.ArrowType.Top,
                        NeedPlaySound = true,
                        Text = Localizer.Instance.Localize("controls-wizardPopup-globalMapLocationInfo"),
                    };
                    AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                }
            }
            if (!mode)
            {
                // Leaving the map ends the guide when PrevStep is either attack-button step or
                // Step is still GlobalMap. For example, SetWizardStep(RaidLocationAttackButton)
                // followed by SetWizardStep(TroopsSendFormSelectTroops) leaves PrevStep at
                // RaidLocationAttackButton, so a map exit then ends the guide.
                if (PrevStep == WizardStep.QuestAttackButton || Step == WizardStep.GlobalMap || PrevStep == WizardStep.RaidLocationAttackButton)
                {
                    DisableWizard();
                }
            }
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Leaving the sector is ignored.
            if (!mode)
                return;

            if (Step == WizardStep.SectorNavigationQuests )
            {
                // Re-applies the quests step each time the sector is shown; this sets PrevStep to
                // SectorNavigationQuests as well.
                SetWizardStep(Step);
            }
            // The assistant-only map step ends when the sector opens.
            if (Step == WizardStep.GlobalMapAssistantOnly)
            {
                DisableWizard();
            }
        }

        private void DisableWizard()
        {
            // Only ExpectedForm is reset; Step and PrevStep keep their values.
            ExpectedForm = FormType.QuestInfoForm;

            if (OnFinished != null)
                OnFinished();
        }

        public override void SetWizardStep(WizardStep step)
        {
            // PrevStep must be captured before Step changes, because RefreshByGlobalMapState reads
            // it.
            PrevStep = Step;
            Step = step;
            ScheduleStep();
        }

        public override void SetWizardInitialStep()
        {
            // Clears the popup text and the expected form without touching Step.
            Parameters = new PopupParams() { Text = string.Empty };
            ExpectedForm = FormType.None;
        }

        private void ScheduleStep()
        {
            // GlobalMap, None and any other step without a case leave Parameters unchanged.
            switch (Step)
            {
                case WizardStep.SectorNavigationQuests:
                    SetQuestsStep();
                    break;
                case WizardStep.QuestAttackButton:
                    SetQuestAttackButtonStep();
                    break;
                case WizardStep.RaidLocationAttackButton:
                    SetRaidLocationAttackButtonStep();
                    break;
                case WizardStep.TroopsSendFormSelectTroops:
                    SetTroopsSendFormSelectTroopsStep();
                    break;
                case WizardStep.TroopsSendFormSendTroops:
                    SetTroopsSendFormSendTroopsStep();
                    break;
                case WizardStep.RaidAttackInProgress:
                    SetRaidAttackInProgressStep();
                    break;
                case WizardStep.MilitaryReport:
                    SetMilitaryReportStep();
                    break;
                case WizardStep.GlobalMapAssistantOnly:
                    SetGlobalMapAssistantOnlyStep();
                    break;
            }
        }

        private void SetQuestAttackButtonStep()
        {
            // The callback does nothing, so a click does not advance this step; progress comes
            // from RefreshByGlobalMapState and Refresh.
            Parameters = new PopupParams()
            {
                EnableSelectionArea = true,
                WizardCallback = () =>
                {
                },
                ShowNavigation = true,
                ResetSelectionAreaAfterClick = true, 
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestAttackButton);

            // Set together with the attack-button step and not cleared anywhere in this class.
            AppViewModel.MainScene.Context.Wizard.Utils.IgnoreFirstGlobalMapMenuHiding = true;
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams()
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty,
            };
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);

            // With ExpectedForm at None, any form opened on this step ends the guide.
            ExpectedForm = FormType.None;
        }

        private void SetRaidLocationAttackButtonStep()
        {
            Parameters = new PopupParams()
            {
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.RaidLocationAttackButton);
            // Lets the troop sending form open without ending the guide.
            ExpectedForm = FormType.TroopsSendingForm;

        }

        private void SetTroopsSendFormSelectTroopsStep()
        {
            // Each troop step's callback advances one step: select troops leads to send troops,
            // and send troops leads to attack in progress.
            Parameters = new PopupParams()
            {
                WizardCallback = () =>
                {
                    SetWizardStep(WizardStep.TroopsSendFormSendTroops);
                },
                EnableSelectionArea = true,
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty,
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSelectTroops);
        }

        private void SetTroopsSendFormSendTroopsStep()
        {
            // Shade, blocker and assistant appear only for the first location quest; the next
            // button and sound are always on.
            Parameters = new PopupParams()
            {
                EnableSelectionArea = true,
                WizardCallback = () =>
                {
                    SetWizardStep(WizardStep.RaidAttackInProgress);
                },
                ShowClickableBlocker = _firstLocationQuest,
                ShowFullShade = _firstLocationQuest,
                ShowNavigation = true,
                ShowAssistant = _firstLocationQuest,
                ShowNextButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-troopsSendingInfo"),
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.TroopsSendFormSendTroops);
        }

        private void SetRaidAttackInProgressStep()
        {
            // No UImanager step is set here. The popup shows a close button, and ExpectedForm
            // becomes BattleResultForm so the report can open later.
            Parameters = new PopupParams()
            {
                ShowClickableBlocker = _firstLocationQuest,
                ShowFullShade = _firstLocationQuest,
                ShowAssistant = _firstLocationQuest,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-globalMapUnitInWay"),
            };
            ExpectedForm = FormType.BattleResultForm;
        }

        private void SetMilitaryReportStep()
        {
            // Only Parameters change; the popup is refreshed when BattleResultForm opens on this
            // step.
            Parameters = new PopupParams()
            {
                ShowClickableBlocker = true,
                ShowFullShade = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-raidLocationQuestBattleReport"),
            };
        }

        private void SetGlobalMapAssistantOnlyStep()
        {
            // Uses ShowClickableBlocker2 rather than the first blocker and expects no form. It
            // refreshes the popup immediately because no UImanager step is set.
            Parameters = new PopupParams()
            {
                ShowFullShade = true,
                ShowClickableBlocker2 = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowCloseButton = true,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-globalMapInfo"),
            };
            ExpectedForm = FormType.None;

            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }
    }
}
