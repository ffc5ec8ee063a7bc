/*
 * Guides the player through a troop training quest. It leads from quest info to the unit shop,
 * into unit info for the required troop type, on to the queue boost and boost form, and back to
 * the quest list once the quest completes. _firstWizardTroopsQuest, set from the quest prototype,
 * switches between a richer popup (shade, assistant, localized text) and a lighter arrow-only one.
 * Quest state changes are subscribed so Refresh can detect completion. DisableWizard calls
 * ResetWizard, clearing Step, PrevStep and ExpectedForm, before raising OnFinished.
 */
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Forms.UnitInfo;
using System.Linq;
using Assets.ViewModel.Base;


namespace Assets.ViewModel.Controls.Wizard
{
	public class TroopsTrainingWizardContext : BaseWizardContext
	{
		/// <summary>
		/// Set true for one quest prototype and false for another; any other prototype leaves the
		/// previous value. It selects the spearman step and the full-shade popup variants.
		/// </summary>
		bool _firstWizardTroopsQuest;

		public TroopsTrainingWizardContext()
		{
			ResetWizard();
		}

		/// <summary>
		/// State is assigned before any exit. The wizard ends if the quest is complete or if the
		/// factory already has an in-progress order for the quest's troop type, which comes from
		/// the first completion entry.
		/// </summary>
		public override void SetQuestState(UserRef<QuestState> questState)
		{
			var state = GetQuestState(questState);
			State = questState;

			if (state.StateId == QuestStateId.Completed)
			{
				DisableWizard();

				return;
			}

			using (var user = AppModel.ReadUser())
			{
				var orders = user.Troops.Factory.GetOrdersInProgress();
				
				if (orders.Any(o => o.TypeId == (int)state.Completions[0].ByTroops.TroopsTypeId))
				{
					DisableWizard();

					return;
				}
			}

			TypeId = (int)state.Completions[0].ByTroops.TroopsTypeId;

			// Only these two prototypes also set ScrollIndex; for others it stays unchanged.
			if (state.PrototypeId == 200109)
			{
				_firstWizardTroopsQuest = true;
				ScrollIndex = 4;
			}
			if (state.PrototypeId == 200119)
			{
				_firstWizardTroopsQuest = false;
				ScrollIndex = 5;
			}

			Step = WizardStep.QuestInfo;
		}

		/// <summary>
		/// Enables the quest state change event on the subscriber so Refresh can react to quest
		/// completion.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.QuestStateChanged);
		}

		/// <summary>
		/// Once the quest is complete, Step switches to the quest list without applying it, and for
		/// the non-first quest the current form is closed too. RefreshBySectorState later applies
		/// the stored step; otherwise the current step is re-applied.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			if (!State.IsNull && GetQuestState(user).StateId == QuestStateId.Completed)
			{
				Step = WizardStep.SectorNavigationQuests;
				if (!_firstWizardTroopsQuest)
				{
					AppViewModel.Forms.Close();
				}
				return;
			}

			ScheduleStep();
		}

		protected override void RefreshByGlobalMapState(bool mode)
		{
			if (mode)
			{
				DisableWizard();
			}
		}

		/// <summary>
		/// On return to the sector view, a pending quest-list step is applied. The wizard survives
		/// only on the quest-list or unit shop navigation steps.
		/// </summary>
		protected override void RefreshBySectorState(bool mode)
		{
			if (!mode || !Enabled)
				return;

			if (Step == WizardStep.SectorNavigationQuests)
			{
				SetWizardStep(Step);
			}

			if (Step != WizardStep.SectorNavigationQuests && 
				Step != WizardStep.SectorNavigationUnitShop)
			{
				DisableWizard();
			}
		}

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
							// Leaving quest info keeps the wizard only on the unit shop navigation
							// step from SetWizardInitialStep.
							if (Step != WizardStep.SectorNavigationUnitShop)
							{
								DisableWizard();
								return;
							}

							AppViewModel.MainScene.Context.Wizard.RefreshPopup();
							MarkAsDirty();

							LastClosedForm = FormType.QuestInfoForm;
						}
						break;
					}
				case FormType.UnitShopForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.UnitShopForm;

							using (var user = AppModel.ReadUser())
							{
								// With no orders queued, the shop highlights the quest's unit and
								// expects unit info next. With any order queued, it jumps to the
								// queue boost step and expects the boost form.
								if (user.Troops.Factory.OrdersCount == 0)
								{
									user.Dispose();

									// SetWizardStep also turns the spearman step into the huntress
									// step when the flag is false, so the two checks agree.
									SetWizardStep(_firstWizardTroopsQuest ? WizardStep.UnitShopSpearmanQuest : WizardStep.UnitShopHuntressQuest);

									ExpectedForm = FormType.UnitInfoForm;
									break;
								}
							}
							SetWizardStep(WizardStep.UnitShopQueueBoost);

							ExpectedForm = FormType.BoostForm;
						}
						else
						{
							// Closing the shop on the quest-list step re-applies that step's
							// popup.
							if (Step == WizardStep.SectorNavigationQuests)
							{
								ScheduleStep();
							}

							LastClosedForm = FormType.UnitShopForm;
						}
						break;
					}
				case FormType.UnitInfoForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.UnitInfoForm;
							var contextState = state.GetRootContextState() as UnitInfoContext.State;

							// Unit info for a troop type other than the quest's ends the wizard.
							// Opening unit info while on the queue boost step also ends it.
							if (contextState != null && (int)GetQuestState(State).Completions[0].ByTroops.TroopsTypeId != contextState.UnitType.Id)
							{
								DisableWizard();

								return;
							}
							if (Step == WizardStep.UnitShopQueueBoost)
							{
								DisableWizard();
								return;
							}

							// After this call Step is OpenedUnitInfo, so PrevStep records that
							// step and the shop is expected next.
							SetWizardStep(WizardStep.OpenedUnitInfo);

							ExpectedForm = FormType.UnitShopForm;
							PrevStep = Step;
						}
						else
						{
							LastClosedForm = FormType.UnitInfoForm;
							// Closing unit info always makes the shop the expected form.
							ExpectedForm = FormType.UnitShopForm;
						}
						break;
					}
				case FormType.BoostForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.BoostForm;

							// ScheduleStep has no case for UnitBoostForm, so no popup setter runs
							// here; the shop is expected afterwards.
							SetWizardStep(WizardStep.UnitBoostForm);

							ExpectedForm = FormType.UnitShopForm;
						}
						else
						{
							LastClosedForm = FormType.BoostForm;
						}

						break;
					}
			}
		}

		/// <summary>
		/// Also run by the constructor; sealing keeps that constructor call from reaching a further
		/// override.
		/// </summary>
		public sealed override void ResetWizard()
		{
			ExpectedForm = FormType.QuestInfoForm;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		void DisableWizard()
		{
			ResetWizard();
			if (OnFinished != null)
				OnFinished();
		}

		public override void RefreshWizard()
		{
			MarkAsDirty();
		}

		public override void SetWizardInitialStep()
		{
			Parameters = new PopupParams
			{
				Text = string.Empty
			};

			ExpectedForm = FormType.UnitShopForm;
			Step = WizardStep.SectorNavigationUnitShop;
		}

		void ScheduleStep()
		{
			switch (Step)
			{
				case WizardStep.SectorNavigationUnitShop:
					SetSectorNavigationUnitShopStep();
					break;
				case WizardStep.QuestInfo:
					SetQuestInfoStep();
					break;
				case WizardStep.SectorNavigationQuests:
					SetQuestsStep();
					break;
				case WizardStep.UnitShopSpearmanQuest:
					SetUnitShopSpearmanQuestStep();
					break;
				case WizardStep.UnitShopHuntressQuest:
					SetUnitShopHuntressQuestStep();
					break;
				case WizardStep.OpenedUnitInfo:
					SetOpenedUnitInfoStep();
					break;
				case WizardStep.UnitShopQueueBoost:
					SetUnitShopQueueBoostStep();
					break;
				case WizardStep.UnitShopAssistantOnly:
					SetUnitShopAssistantOnlyStep();
					break;
				case WizardStep.InfantryTab:
					SetInfantryTabStep();
					break;
			}
		}

		/// <summary>
		/// Applies a step at once. A spearman request while the flag is false, as after prototype
		/// 200119, becomes UnitShopHuntressQuest.
		/// </summary>
		public override void SetWizardStep(WizardStep step)
		{
			Step = step;

			if (step == WizardStep.UnitShopSpearmanQuest && !_firstWizardTroopsQuest)
			{
				Step = WizardStep.UnitShopHuntressQuest;
			}

			ScheduleStep();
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


		void SetSectorNavigationUnitShopStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty

			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationUnitShop);
		}

		void SetUnitShopSpearmanQuestStep()
		{
			Parameters = new PopupParams
			{
				ShowFullShade = true,
				ShowClickableBlocker = true,
				ShowNavigation = true,
				ShowAssistant = true,
				ShowNextButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Left,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopSpearmanQuest")
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.UnitShopSpearmanQuest);
		}

		void SetUnitShopHuntressQuestStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Left,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.UnitShopHuntressQuest);
		}

		void SetOpenedUnitInfoStep()
		{
			// The callback runs the shared resource capacity check for the quest's troop type.
			// Shade, blocker and assistant appear only on the first troops quest.
			Parameters = new PopupParams
			{
				WizardCallback = () => {
					var unitType = GetQuestState(State).Completions[0].ByTroops.TroopsTypeId;
					AppViewModel.MainScene.Context.Wizard.Utils.CheckForResourcesCapacity((int)unitType);
				},
				EnableSelectionArea = true,
				ShowFullShade = _firstWizardTroopsQuest,
				ShowClickableBlocker = _firstWizardTroopsQuest,
				ShowNavigation = true,
				ShowAssistant = _firstWizardTroopsQuest,
				ShowNextButton = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = Localizer.Instance.Localize("controls-wizardPopup-openedUnitInfo")
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.OpenedUnitInfo);
		}

		/// <summary>
		/// Unlike the arrow steps, this one refreshes the popup directly instead of passing a step
		/// to the UI manager, and it keeps the shop as the expected form.
		/// </summary>
		void SetUnitShopQueueBoostStep()
		{
			Parameters = new PopupParams
			{
				ShowFullShade = _firstWizardTroopsQuest,
				ShowClickableBlocker2 = _firstWizardTroopsQuest,
				ShowAssistant = _firstWizardTroopsQuest,
				ShowCloseButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopQueueBoost")
			};

			ExpectedForm = FormType.UnitShopForm;
			AppViewModel.MainScene.Context.Wizard.RefreshPopup();

		}

		/// <summary>
		/// Shows the full shade and assistant regardless of the flag, and sets ExpectedForm to
		/// None.
		/// </summary>
		void SetUnitShopAssistantOnlyStep()
		{
			Parameters = new PopupParams
			{
				ShowFullShade = true,
				ShowClickableBlocker2 = true,
				ShowAssistant = true,
				ShowCloseButton = true,
				NeedPlaySound = true,
				Text = Localizer.Instance.Localize("controls-wizardPopup-unitShopAssistantOnly")
			};

			ExpectedForm = FormType.None;
			AppViewModel.MainScene.Context.Wizard.RefreshPopup();
		}

		void SetInfantryTabStep()
		{
			// Records the current step as PrevStep before pointing right at the infantry tab.
			PrevStep = Step;

			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				Text = string.Empty

			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.InfantryTab);
		}
	}
}
