/*
 * Guides the player from a quest to sending resources to another alliance member: quest info, the
 * sector, the embassy, the members list, the send form and then the resource unit on the map.
 * SetQuestState starts the wizard only for an unfinished quest when HasActiveTechnology(1052, 1)
 * holds and the user's alliance membership lists more than one member; it also picks ItemIndex
 * from the user's rank. SetWizardStep and Refresh run ScheduleStep, whose step methods set
 * Parameters, often move ExpectedForm on to the next form, and pass the step to UImanager. Form,
 * sector and global-map events advance the flow or call DisableWizard, which resets ExpectedForm
 * and both steps and raises OnFinished.
 */
using Assets.ViewModel.Common.Navigation;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class SendResourcesWizardContext : BaseWizardContext
    {
        public SendResourcesWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        public override void SetQuestState(UserRef<QuestState> state)
        {
            // A Completed quest ends the wizard before any user data is read.
            if (GetQuestState(state).StateId == QuestStateId.Completed)
            {
                DisableWizard();
                return;
            }

            bool multipleUsers;
            using (var user = AppModel.ReadUser())
            {
                // If the technology check fails, the user is not in an alliance, or Membership is
                // null, the wizard ends before Membership is read.
                if (!user.Technologies.HasActiveTechnology(1052, 1) || !user.Alliance.UserInAlliance || user.Alliance.Membership == null)
                {
                    user.Dispose();
                    DisableWizard();
                    return;
                }

                // A null Members list counts the same as a single member. For example, with 1
                // member multipleUsers is false and the wizard ends after the using block.
                multipleUsers = user.Alliance.Membership.Members != null && user.Alliance.Membership.Members.Count > 1;
                // A leader in an alliance with other members gets ItemIndex 1, and any other rank
                // gets 0. A lone leader, or a user with no rank, keeps the previous ItemIndex.
                if (user.Alliance.UserRankId.HasValue)
                {
                    if (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader && user.Alliance.Membership.Members != null && user.Alliance.Membership.Members.Count > 1)
                    {
                        ItemIndex = 1;
                    }
                }

                if (user.Alliance.UserRankId.HasValue)
                {
                    if (user.Alliance.UserRankId.Value != AllianceMemberRankId.Leader)
                    {
                        ItemIndex = 0;
                    }
                }
            }

            if (!multipleUsers)
            {
                DisableWizard();
                return;
            }

            // State, TypeId and the QuestInfo step are set only after every check has passed.
            State = state;
            TypeId = -1;
            Step = WizardStep.QuestInfo;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            // Only entering sector mode counts here. SectorNavigationQuests is re-run and
            // ExpectedForm becomes None, so a later form opening ends the wizard.
            // SectorNavigationAlliances keeps waiting, and every other step ends the wizard.
            if (!mode)
                return;

            if (Step == WizardStep.SectorNavigationQuests)
            {
                SetWizardStep(Step);
                ExpectedForm = FormType.None;
            }
            else if (Step != WizardStep.SectorNavigationQuests && Step != WizardStep.SectorNavigationAlliances)
                DisableWizard();
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            // Entering the global map ends the wizard unless Step is ResourceUnitOnMap. In that
            // case, or on any leave, Step becomes SectorNavigationQuests without scheduling, and
            // the next sector-mode refresh shows it.
            if (mode && Step != WizardStep.ResourceUnitOnMap)
                DisableWizard();
            else
                Step = WizardStep.SectorNavigationQuests;
        }

        protected override void RefreshByFormsState(IFormState state)
        {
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
                        // Closing quest info continues only from SectorNavigationAlliances, which
                        // SetWizardInitialStep sets; the popup is then refreshed and RefreshWizard
                        // calls MarkAsDirty.
                        if (Step != WizardStep.SectorNavigationAlliances)
                        {
                            DisableWizard();
                            return;
                        }
                        AppViewModel.MainScene.Context.Wizard.RefreshPopup();
                        RefreshWizard();
                        LastClosedForm = FormType.QuestInfoForm;
                    }

                    break;
                case FormType.EmbassyForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.EmbassyForm;
                        // The embassy is accepted only from SectorNavigationAlliances. It moves to
                        // AllianceInfoMemebers, which makes AllianceMembersForm the expected form.
                        if (Step == WizardStep.SectorNavigationAlliances)
                        {
                            SetWizardStep(WizardStep.AllianceInfoMemebers);
                        }
                        else DisableWizard();
                    }
                    else
                        LastClosedForm = FormType.EmbassyForm;
                    break;
                case FormType.AllianceMembersForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.AllianceMembersForm;
                        // ExpectedForm stays AllianceMembersForm during this step, so opening any
                        // other form ends the wizard.
                        SetWizardStep(WizardStep.AllianceMember);
                    }
                    else LastClosedForm = FormType.AllianceMembersForm;
                    break;
                case FormType.SendResourcesForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.SendResourcesForm;
                        // Reaching this case requires ExpectedForm to be SendResourcesForm, which
                        // only the AllianceMemberSend step sets; the next step then resets
                        // ExpectedForm to None.
                        SetWizardStep(WizardStep.SendResourcesButton);
    
                    }
                    break;
            }
        }

        public override void RefreshWizard()
        {
            MarkAsDirty();
        }

        /// <summary>
        /// Sets ExpectedForm to None rather than the constructor's QuestInfoForm, and leaves
        /// TypeId, ItemIndex and the form history as they were.
        /// </summary>
        public sealed override void ResetWizard()
        {
            ExpectedForm = FormType.None;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        private void DisableWizard()
        {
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
            // Prepares the sector part with EmbassyForm expected and Step at
            // SectorNavigationAlliances, without scheduling the step.
            Parameters = new PopupParams { Text = string.Empty };

            ExpectedForm = FormType.EmbassyForm;
            Step = WizardStep.SectorNavigationAlliances;
        }

        /// <summary>
        /// Steps with no case here, such as None, leave Parameters and the UI unchanged.
        /// </summary>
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
                case WizardStep.SectorNavigationAlliances:
                    SetSectorNavigationAlliancesStep();
                    break;
                case WizardStep.AlliancesWrongTab:
                    SetAlliancesWrongTabStep();
                    break;
                case WizardStep.AllianceInfoMemebers:
                    SetAllianceInfoMemebersStep();
                    break;
                case WizardStep.AllianceMember:
                    SetAllianceMemberStep();
                    break;
                case WizardStep.AllianceMemberSend:
                    SetAllianceMemberSendStep();
                    break;
                case WizardStep.SendResourcesButton:
                    SetSendResourcesButtonStep();
                    break;
                case WizardStep.ResourceUnitOnMap:
                    SetResourceUnitOnMapStep();
                    break;
            }
        }

        private void SetQuestInfoStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        private void SetSectorNavigationAlliancesStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationAlliances);
        }

        private void SetQuestsStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                Text = string.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetAlliancesWrongTabStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Left,
                Text = string.Empty
            };

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.AlliancesWrongTab);
        }

        private void SetAllianceInfoMemebersStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            // From here the members form is the one allowed to open; the embassy was the previous
            // expected form.
            ExpectedForm = FormType.AllianceMembersForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.AllianceInfoMemebers);
        }

        private void SetAllianceMemberStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            ExpectedForm = FormType.AllianceMembersForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.AllianceMember);
        }

        private void SetAllianceMemberSendStep()
        {
            Parameters = new PopupParams
            {
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };

            ExpectedForm = FormType.SendResourcesForm;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.AllianceMemberSend);
        }

        private void SetSendResourcesButtonStep()
        {
            Parameters = new PopupParams
            {
                EnableSelectionArea = true,
                WizardCallback = () =>
                {
                   SetWizardStep(WizardStep.ResourceUnitOnMap);
                },
                ShowNavigation = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            };
            ExpectedForm = FormType.None;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SendResourcesButton);
        }

        private void SetResourceUnitOnMapStep()
        {
            Parameters = new PopupParams
            {
                Text = string.Empty
            };
            // PrevStep is set to ResourceUnitOnMap itself, and the popup is refreshed with no text
            // or arrow. The global-map hook keeps the wizard running on map entry only while Step
            // is this value.
            PrevStep = Step;
            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }
    }
}
