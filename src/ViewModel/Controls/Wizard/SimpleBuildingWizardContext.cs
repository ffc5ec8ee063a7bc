/*
 * Guides the player through a quest that is completed by building something. It leads from the
 * quest info form, through the building shop or the building info form, and shuts itself down when
 * the player strays. SetQuestState decides whether to start at all, and SetWizardInitialStep picks
 * the shop route or the info route from the quest prototype. Form, sector and global-map events
 * then move Step forward or end the wizard. Each step setter stores popup Parameters and passes
 * the step to the shared wizard UI manager. ExpectedForm holds the one form that may open next.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingShop;
using Assets.ViewModel.Popups;
using System.Linq;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.Wizard
{
	public class SimpleBuildingWizardContext : BaseWizardContext
	{
		/// <summary>
		/// Starts idle with no step, waiting for the quest info form; nothing is shown until
		/// SetQuestState sets a step.
		/// </summary>
		public SimpleBuildingWizardContext()
		{
			ExpectedForm = FormType.QuestInfoForm;
			Step = WizardStep.None;
			PrevStep = WizardStep.None;
		}

		/// <summary>
		/// Binds the wizard to a quest and takes the building type from the quest's first
		/// completion entry, so the quest needs at least one. It raises OnFinished and exits when a
		/// building is already under construction, when the building cannot be bought yet, or when
		/// the quest is already completed; otherwise the wizard starts at QuestInfo.
		/// </summary>
		public override void SetQuestState(UserRef<QuestState> state)
		{
			State = state;
			TypeId = GetQuestState(state).Completions[0].ByBuilding.SotId;

			using (var user = AppModel.ReadUser())
			{
				// A non-empty result from the sector's in-progress construction lookup ends the
				// wizard before it starts.
				if (AotFixes.AotAny(user.Sector.GetBuildingInConstructionProgress(true)))
				{
					DisableWizard();

					return;
				}

				// Resolves the static object type and its buying state for the prerequisite check
				// below.
				var so = StaticData.GetObjectType(TypeId);
				var buying = user.Buying.GetBuyingObject(so);

				// A non-empty MissingObjects list stops the wizard here. The building info check
				// further down also requires a non-zero count.
				if (buying.Buyable.MissingObjects != null && buying.Buyable.MissingObjects.Count != 0)
				{
					DisableWizard();

					return;
				}
			}

			if (GetQuestState(state).StateId == QuestStateId.Completed)
			{
				DisableWizard();

				return;
			}

			Step = WizardStep.QuestInfo;
		}

		/// <summary>
		/// Re-applies the current step's popup using the user context the base class supplies.
		/// </summary>
		protected override void Refresh(UserReadContext user)
		{
			ScheduleStep(user);
		}

		public override void RefreshWizard()
		{
			MarkAsDirty();
		}

		/// <summary>
		/// Opening any form other than ExpectedForm ends the wizard at once. Closing a form always
		/// reaches the switch, and each of the four tracked forms records itself in LastClosedForm
		/// on close.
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
				case FormType.BuildingInfoForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.BuildingInfoForm;

							using (var user = AppModel.ReadUser())
							{
								// The root context state may be absent or of another type; then
								// the type and prerequisite check is skipped and the step still
								// advances.
								var buildingInfoState = state.GetRootContextState() as BuildingInfoContext.State;
								var buildingTypeId = GetQuestState(user).Completions[0].ByBuilding.SotId;

								if (buildingInfoState != null)
								{
									var buildingObject = buildingInfoState.ObjectRef.Get(user);

									// Ends the wizard if info is open for a different building
									// type, or for the right one while it still lacks
									// prerequisites. Example: the quest needs type 5 and info is
									// shown for type 7, so the wizard finishes.
									if (buildingObject.TypeId != buildingTypeId || (buildingObject.Buyable.MissingObjects != null && buildingObject.Buyable.MissingObjects.Count != 0))
									{
										DisableWizard();

										return;
									}
								}
							}

							// Advances to the building info popup, whose callback runs the
							// resource capacity check for the quest's building.
							SetWizardStep(WizardStep.OpenedBuildingInfo);
						}
						else
						{
							LastClosedForm = FormType.BuildingInfoForm;

							// Closing building info during either info step ends the tutorial; in
							// earlier steps the close is only recorded.
							if (Step == WizardStep.OpenedBuildingInfo ||
								Step == WizardStep.BuildingInfoBoost)
							{
								DisableWizard();
							}
						}

						break;
					}
				case FormType.QuestsForm:
					{
						if (state.IsOpened)
						{
							LastOpenedForm = FormType.QuestsForm;

							// Opening the quest list while the wizard points at it finishes the
							// wizard.
							if (Step == WizardStep.SectorNavigationQuests)
							{
								DisableWizard();
							}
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
							// Leaving quest info keeps the wizard alive only on the shop or
							// building info step set by SetWizardInitialStep; in that case the
							// shared popup is refreshed for that step.
							if (Step != WizardStep.BuildingShop &&
								Step != WizardStep.OpenedBuildingInfo)
							{
								DisableWizard();
							}
							else
								AppViewModel.MainScene.Context.Wizard.RefreshPopup();

							LastClosedForm = FormType.QuestInfoForm;
						}
						break;
					}
				case FormType.BuildingShopForm:
					{
						if (state.IsOpened)
						{
							var buildingShopState = state.GetRootContextState() as BuildingShopContext.State;
							// A shop opened for a specific slot must match the slot the UI manager
							// targets. On a mismatch the shop step is still set on the UI manager
							// before the wizard ends. With no slot or no target, the check is
							// skipped.
							if (buildingShopState != null && buildingShopState.SlotId.HasValue)
							{
								if (AppViewModel.MainScene.Context.Wizard.UImanager.TargetSlot != null)
								{
									if (buildingShopState.SlotId.Value != AppViewModel.MainScene.Context.Wizard.UImanager.TargetSlot.Value)
									{
										AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BuildingShop);
										DisableWizard();

										return;
									}
								}
							}
							
							// After a valid shop open, the context is marked dirty, the shop step
							// is shown, and building info becomes the only form allowed next.
							RefreshWizard();

							LastOpenedForm = state.Type;
							AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BuildingShop);
							ExpectedForm = FormType.BuildingInfoForm;
						}
						else
						{
							LastClosedForm = state.Type;
						}
						break;
					}
			}
		}

		/// <summary>
		/// Switching to the global map ends the wizard; leaving it does nothing.
		/// </summary>
		protected override void RefreshByGlobalMapState(bool mode)
		{
			if (mode)
			{
				DisableWizard();
			}
		}

		/// <summary>
		/// Ends the wizard when the sector view shows while the shop was the last opened form and
		/// building info is still expected.
		/// </summary>
		protected override void RefreshBySectorState(bool mode)
		{
			if (!mode || !Enabled)
				return;

			if (LastOpenedForm == FormType.BuildingShopForm)
			{
				if (ExpectedForm == FormType.BuildingInfoForm)
				{
					DisableWizard();
				}
			}
		}

		/// <summary>
		/// Resets only ExpectedForm and leaves Step as it is, so callers return right after calling
		/// it.
		/// </summary>
		private void DisableWizard()
		{
			ExpectedForm = FormType.QuestInfoForm;
			if (OnFinished != null)
				OnFinished();
		}

		/// <summary>
		/// Stores the step and then applies its popup at once.
		/// </summary>
		public override void SetWizardStep(WizardStep step)
		{
			Step = step;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				ScheduleStep(user);
			}
		}

		/// <summary>
		/// Chooses the route from the quest prototype id: one fixed set of ids goes straight to
		/// building info and another to the building shop. Any other id leaves Step and
		/// ExpectedForm as SetQuestState left them.
		/// </summary>
		public override void SetWizardInitialStep()
		{
			Parameters = new PopupParams()
			{
				Text = string.Empty
			};

			var itemWithState = GetQuestState(State);

			if (itemWithState.PrototypeId == 200115 ||
				itemWithState.PrototypeId == 200116 ||
				itemWithState.PrototypeId == 200117 ||
				itemWithState.PrototypeId == 200103)
			{
				// open building info window
				ExpectedForm = FormType.BuildingInfoForm;
				Step = WizardStep.OpenedBuildingInfo;
			}
			else if (itemWithState.PrototypeId == 200105 ||
					 itemWithState.PrototypeId == 200106 ||
					 itemWithState.PrototypeId == 200108 ||
					 itemWithState.PrototypeId == 200126 ||
					 itemWithState.PrototypeId == 200125 ||
					 itemWithState.PrototypeId == 200162 ||
					 itemWithState.PrototypeId == 200163 ||
					 itemWithState.PrototypeId == 70631  ||
					 itemWithState.PrototypeId == 70760)
			{
				// send to shop
				ExpectedForm = FormType.BuildingShopForm;
				Step = WizardStep.BuildingShop;
			}
		}

		/// <summary>
		/// Maps Step to its popup setter, and steps without a case show nothing. On QuestInfo, if
		/// the first building of this type already has construction in progress, the wizard ends
		/// instead.
		/// </summary>
		void ScheduleStep(UserReadContext user)
		{
			switch (Step)
			{
				case WizardStep.SectorBuilding:
					SetSectorBuildingStep();
					break;
				case WizardStep.OpenedBuildingInfo:
					SetBuildingInfoStep();
					break;
				case WizardStep.BuildingInfoBoost:
					SetBuildingInfoBoostStep();
					break;
				case WizardStep.BuildingShop:
					SetBuildingShopStep();
					break;
				case WizardStep.SectorNavigationQuests:
					SetQuestsStep();
					break;
				case WizardStep.QuestInfo:
					var building = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == TypeId);
					
					if (building != null && building.ConstructionInfo.IsInProgress)
					{
						DisableWizard();
						break;
					}

					SetQuestInfoStep();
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

		void SetSectorBuildingStep()
		{
		}

		/// <summary>
		/// The callback re-reads the quest's building type and runs the shared resource capacity
		/// check for it. The selection area is enabled only on this step.
		/// </summary>
		void SetBuildingInfoStep()
		{
			Parameters = new PopupParams
				{
					WizardCallback = () => {
						var itemWithState = GetQuestState(State);
						int sotId = itemWithState.Completions[0].ByBuilding.SotId;
						AppViewModel.MainScene.Context.Wizard.Utils.CheckForResourcesCapacity(sotId);
					},
					EnableSelectionArea = true,
					ShowNavigation = true,
					NavArrowType = WizardPopupContext.ArrowType.Top,
					Text = string.Empty
				};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.OpenedBuildingInfo);
		}

		void SetBuildingInfoBoostStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BuildingInfoBoost);
		}

		void SetBuildingShopStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Top,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BuildingShop);
		}

		/// <summary>
		/// Points right toward the quest list and then asks the form navigation to close the
		/// current form.
		/// </summary>
		void SetQuestsStep()
		{
			Parameters = new PopupParams
			{
				ShowNavigation = true,
				NavArrowType = WizardPopupContext.ArrowType.Right,
				Text = string.Empty
			};

			AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
			AppViewModel.Forms.Close();
		}
	}
}
