/*
 * Shows a single assistant popup for daily quests. The wizard ends on any sector or global-map
 * entry and on any form opened other than the expected one. Nothing is subscribed, so
 * SetWizardStep(DailyQuest) is the only path that sets popup parameters. That step clears
 * ExpectedForm, so any later form open ends the wizard.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Popups;
using System;
using Assets.Model.Common.Localization;
using UnityEngine;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard {
    public class DailyQuestsWizardContext : BaseWizardContext {
        
        public DailyQuestsWizardContext()
        {
            ExpectedForm = FormType.QuestInfoForm;
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
        }

        protected override void RefreshBySectorState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        protected override void RefreshByGlobalMapState(bool mode)
        {
            if (mode) {
                DisableWizard();
            }
        }

        /// <summary>
        /// Only restores ExpectedForm and raises OnFinished; Step keeps its value.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.QuestInfoForm;
            if (OnFinished != null) OnFinished();
        }

        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && state.Type != ExpectedForm) {
                DisableWizard();
            }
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
                case WizardStep.DailyQuest:
                    SetDailyQuestStep();
                    break;

                // SectorNavigationDailyQuests is accepted but shows nothing.
                case WizardStep.SectorNavigationDailyQuests:
                    break;
            }
        }

        private void SetDailyQuestStep()
        {
            Parameters = new PopupParams
            {
                ShowFullShade = true,
                ShowClickableBlocker = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                NeedPlaySound = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = Localizer.Instance.Localize("controls-wizardPopup-dailyQuests")
            };
            // ExpectedForm None makes any form opened during this step end the wizard.
            ExpectedForm = FormType.None;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.DailyQuest);
        }
    }
}
