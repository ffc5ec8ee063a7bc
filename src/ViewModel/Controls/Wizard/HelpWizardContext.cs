/*
 * Steps an arrow-only tutorial through quest info, settings, the help tab and the sector quests
 * entry. SetQuestState binds the wizard to a quest and starts at QuestInfo unless that quest is
 * already completed. Refresh, driven by the subscription to quest state changes, switches to
 * SectorNavigationQuests and closes the wizard popup once the bound quest completes.
 * RefreshByFormsState records LastOpenedForm and LastClosedForm, so opening settings right after
 * closing quest info moves to HelpTab. DisableWizard puts ExpectedForm back to QuestInfoForm and
 * raises OnFinished without clearing Step.
 */
using Assets.ViewModel.Common.Navigation;
using System;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
	public class HelpWizardContext : BaseWizardContext
	{
		public HelpWizardContext()
		{
			ExpectedForm = FormType.QuestInfoForm;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		public override void SetQuestState(UserRef<QuestState> state)
		{
			// A quest that is already completed ends the wizard at once, and State is left as it
			// was.
			if( GetQuestState(state).StateId == QuestStateId.Completed )
			{
				DisableWizard();
				return;
			}

			State = state;
			TypeId = -1;
			// Only Step is set here; no popup is built until Refresh or SetWizardStep runs
			// ScheduleStep.
			Step = WizardStep.QuestInfo;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.QuestStateChanged);
		}

		protected override void Refresh( UserReadContext user )
		{
			// Before any quest is bound, State.IsNull skips the completion check and the current
			// step is simply redrawn.
			if( !State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed )
			{
				Step = WizardStep.SectorNavigationQuests;
				AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
			}
			else
				ScheduleStep();
		}

		protected override void RefreshBySectorState(bool mode)
		{
			// Entering sector mode while enabled re-issues the quests step; any other step is left
			// alone.
			if( !mode || !Enabled )
				return;

			if( Step == WizardStep.SectorNavigationQuests )
				SetWizardStep(Step);
		}

		protected override void RefreshByGlobalMapState(bool mode)
		{
			if( mode )
				DisableWizard();
		}

		protected override void RefreshByFormsState(IFormState state)
		{
			if( state.IsOpened && (state.Type != ExpectedForm) )
			{
				DisableWizard();
				return;
			}

			switch( state.Type )
			{
				case FormType.SettingsForm:
					if( state.IsOpened )
					{
						LastOpenedForm = FormType.SettingsForm;
						// HelpTab is shown only when settings opens right after quest info was the
						// last form closed.
						if( LastClosedForm == FormType.QuestInfoForm )
							SetWizardStep(WizardStep.HelpTab);
					}
					else
					{
						LastClosedForm = FormType.SettingsForm;
						// Closing settings ends the wizard unless the bound quest has completed.
						if( GetQuestState(State).StateId != QuestStateId.Completed )
							DisableWizard();
					}
					break;
				case FormType.QuestsForm:
					if( state.IsOpened )
						LastOpenedForm = FormType.QuestsForm;
					else 
						LastClosedForm = FormType.QuestsForm;
					break;
				case FormType.QuestInfoForm:
					if( state.IsOpened )
						LastOpenedForm = FormType.QuestInfoForm;
					else
					{
						// Closing quest info is expected only during SectorNavigationSettings; in
						// any other step the wizard ends and LastClosedForm is not updated.
						if( Step != WizardStep.SectorNavigationSettings )
						{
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

		private void DisableWizard()
		{
			// Nothing is reset here: Step keeps its value, and ExpectedForm goes back to
			// QuestInfoForm.
			ExpectedForm = FormType.QuestInfoForm;

			if( OnFinished != null )
				OnFinished();
		}

		public override void SetWizardStep(WizardStep step)
		{
			Step = step;
			ScheduleStep();
		}

		public override void SetWizardInitialStep()
		{
			// Parameters is replaced with an empty-text popup before the step is set; nothing is
			// scheduled in this call.
			Parameters = new PopupParams
			{
				Text = String.Empty,
			};

			ExpectedForm = FormType.SettingsForm;
			Step = WizardStep.SectorNavigationSettings;
		}

		private void ScheduleStep()
		{
			switch( Step )
			{
				case WizardStep.SectorNavigationQuests:
					SetQuestsStep();
					break;

				case WizardStep.QuestInfo:
					SetQuestInfoStep();
					break;

				case WizardStep.SectorNavigationSettings:
					SetSectorNavigationSettingsStep();
					break;

				case WizardStep.HelpTab:
					SetHelpTabStep();
					break;
			}
		}

		private void SetQuestInfoStep()
		{
			// Each step in this wizard shows no text, only a navigation arrow (top here, right for
			// HelpTab and quests).
			Parameters = new PopupParams
				{
					ShowNavigation = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Top,
					Text = String.Empty,
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
		}

		private void SetSectorNavigationSettingsStep()
		{
			Parameters = new PopupParams
				{
					ShowNavigation = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Top,
					Text = String.Empty,
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationSettings);
		}

		private void SetHelpTabStep()
		{
			Parameters = new PopupParams
				{
					ShowNavigation = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Right,
					Text = String.Empty,
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.HelpTab);
		}

		private void SetQuestsStep()
		{
			Parameters = new PopupParams
				{
					ShowNavigation = true,
					NavArrowType = ViewModel.Popups.WizardPopupContext.ArrowType.Right,
					Text = String.Empty,
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
		}
    }
}
