/*
 * Guides the player through the obelisk skill tree while no skill is being researched. It first
 * highlights a tree element, and on a click moves to the develop-skill step with the skill info
 * popup open. Skill changes arrive in Refresh, which ends the guide once a research is running.
 * Entering the sector, or opening any form other than ExpectedForm, also ends it; closing forms is
 * ignored.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Popups;
using System;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
    public class ObeliskWizardContext : BaseWizardContext
    {
        #region .ctor
        public ObeliskWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;

            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }
        #endregion

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Skills.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // A running research ends the guide instead of scheduling a step; on any other skill
            // change the current step is re-applied.
            if (user.Skills.CheckIsSkillResearching())
            {
                DisableWizard();
            }
            else
                ScheduleStep();
        }

        protected override void RefreshBySectorState(bool mode)
        {
            if (mode)
            {
                DisableWizard();
            }
        }

        protected override void RefreshByFormsState(Common.Navigation.IFormState state)
        {
            if (state.IsOpened)
            {
                // Only openings are checked; ExpectedForm is QuestInfoForm until the tree element
                // step sets ObeliskForm.
                if (state.Type != ExpectedForm)
                {
                    DisableWizard();
                }
            }
        }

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

        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.ObeliskTreeElement:
                    {
                        // Set first so the obelisk form counts as expected while this step is
                        // shown.
                        ExpectedForm = FormType.ObeliskForm;

                        // The first skill tree entry of type Ability is looked up once and
                        // captured by the callback; it is null if none exists.
                        var _skill = StaticData.Current.SkillTreeData.FirstOrDefault(s => s.TypeId == TreeElementTypeId.Ability);


                        Parameters = new PopupParams()
                        {
                            WizardCallback = () =>
                            {
                                // Advancing first closes the wizard popup through ScheduleStep,
                                // and then the skill info popup opens for the captured skill.
                                SetWizardStep(WizardStep.ObeliskDevelopSkill);

                                AppViewModel.Popups.Open(PopupType.SkillInfoPopup, new SkillInfoPopupContext.State() { Skill = _skill });
                            },
                            EnableSelectionArea = true,
                            ShowFullShade = true,
                            ShowClickableBlocker = true,
                            ShowNavigation = true,
                            ShowAssistant = true,
                            ShowNextButton = true,
                            NeedPlaySound = true,
                            NavArrowType = WizardPopupContext.ArrowType.Top,
                            Text = Localizer.Instance.Localize("controls-wizardPopup-obeliskInfo"),
                        };

                        AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ObeliskTreeElement);
                    }
                    break;
                case WizardStep.ObeliskDevelopSkill:
                    {
                        // Uses Close rather than CloseSync; ExpectedForm stays ObeliskForm from
                        // the previous step.
                        AppViewModel.Popups.Close(PopupType.WizardPopup);

                        Parameters = new PopupParams()
                        {
                            ShowNavigation = true,
                            Text = string.Empty,
                        };
                        AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ObeliskDevelopSkill);
                    }
                    break;
            }
        }
    }
}
