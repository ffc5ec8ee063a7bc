/*
 * Guides the player through a tech element quest. It leads from quest info to the mail form's
 * scientific tab and first report, then to the tech info form, and finally back to the quest list.
 * SetQuestState starts at QuestInfo unless the quest is already completed, and
 * SetWizardInitialStep then sets the mail route. Form, sector and global-map events advance Step
 * or call DisableWizard, which resets ExpectedForm and raises OnFinished. Each step setter fills
 * Parameters and hands the step to the shared wizard UI manager, and the reports step also allows
 * the tech info form next.
 */
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Localization;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
	public class TechElementWizardContext : BaseWizardContext
	{
		public TechElementWizardContext()
		{
			ExpectedForm = FormType.QuestInfoForm;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		/// <summary>
		/// A completed quest ends the wizard before State is assigned. TypeId is set to -1, and
		/// this class never reads it.
		/// </summary>
		public override void SetQuestState(UserRef<QuestState> state)
		{
			if (GetQuestState(state).StateId == QuestStateId.Completed)
			{
				DisableWizard();

				return;
			}

			State = state;
			TypeId = -1;
			Step = WizardStep.QuestInfo;
		}

		protected override void Refresh(UserReadContext user)
		{
			ScheduleStep();
		}

		/// <summary>
		/// On return to the sector view, a pending quest-list step is applied and ExpectedForm is
		/// set to None. The mail navigation step is left untouched, and any other step ends the
		/// wizard.
		/// </summary>
		protected override void RefreshBySectorState(bool mode)
		{
			if (!mode)
			{
				return;
			}

			if (Step == WizardStep.SectorNavigationQuests)
			{
				SetWizardStep(Step);
				ExpectedForm = FormType.None;
			}
			else if (Step != WizardStep.SectorNavigationMail)
			{
				DisableWizard();
			}
		}

		protected override void RefreshByGlobalMapState(bool mode)
		{
			if (mode)
			{
				DisableWizard();
			}
		}

		/// <summary>
		/// Opening a form other than ExpectedForm ends the wizard at once; closings fall through to
		/// the switch.
		/// </summary>
		protected override void RefreshByFormsState(IFormState state)
		{
			if (state.IsOpened)
			{
				if (state.Type != ExpectedForm)
				{
					DisableWizard();

					return;
				}
			}

			switch (state.Type)
			{
				case FormType.MailForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.MailForm;

							// Mail opened right after quest info closed advances to the scientific
							// tab step.
							if (LastClosedForm == FormType.QuestInfoForm)
								SetWizardStep(WizardStep.ScientificTab);
						}
						else
						{
							LastClosedForm = FormType.MailForm;

							// Closing mail ends the wizard unless the first-report step has
							// already made tech info the expected form.
							if (ExpectedForm != FormType.TechInfoForm)
								DisableWizard();
						}

						break;
					}
				case FormType.QuestsForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.QuestsForm;
						}
						else
						{
							LastClosedForm = FormType.QuestsForm;
						}
						break;
					}
				case FormType.QuestInfoForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.QuestInfoForm;
						}
						else
						{
							// Closing quest info keeps the wizard only on the mail navigation step
							// set by SetWizardInitialStep. In that case the popup is refreshed and
							// the context marked dirty so the step is redrawn.
							if (Step != WizardStep.SectorNavigationMail)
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
				case FormType.TechInfoForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.TechInfoForm;
							// Reaching tech info clears the popup text and stores the final
							// quest-list step without applying it; RefreshBySectorState applies it
							// when the sector view returns.
							ExpectedForm = FormType.None;
							Parameters = new PopupParams
							{
								Text = string.Empty
							};
							AppViewModel.MainScene.Context.Wizard.RefreshPopup();
							Step = WizardStep.SectorNavigationQuests;
						}
						else
						{
							LastClosedForm = FormType.TechInfoForm;
						}
						break;
					}
			}
		}

		public override void RefreshWizard()
		{
			MarkAsDirty();
		}

		void DisableWizard()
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

		public override void SetWizardInitialStep()
		{
			Parameters = new PopupParams
			{
				Text = string.Empty
			};

			ExpectedForm = FormType.MailForm;
			Step = WizardStep.SectorNavigationMail;
		}

		/// <summary>
		/// Steps without a case, including None, show nothing.
		/// </summary>
		void ScheduleStep()
		{
			switch (Step)
			{
				case WizardStep.SectorNavigationQuests:
					SetQuestsStep();
					break;
				case WizardStep.QuestInfo:
					SetQuestInfoStep();
					break;
				case WizardStep.SectorNavigationMail:
					SetSectorNavigationMailStep();
					break;
				case WizardStep.ScientificTab:
					SetMailScientificTabStep();
					break;
				case WizardStep.FirstReport:
					SetMailScientificReportsStep();
					break;
			}
		}

		void SetQuestInfoStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
		}

		void SetSectorNavigationMailStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationMail);
		}

		void SetMailScientificReportsStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			// This step is the only place that makes tech info the expected form.
			ExpectedForm = FormType.TechInfoForm;

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.FirstReport);
		}

		void SetMailScientificTabStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Left,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.ScientificTab);
		}

		void SetQuestsStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				Text = string.Empty

			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
		}
	}
}
