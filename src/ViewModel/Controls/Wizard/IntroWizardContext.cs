/*
 * Runs the intro tutorial as a step machine over two quests, prototype 200101 and then 200102.
 * Initialize finds the quest state that exists and picks a starting Step from whether it is
 * completed and whether a building is under construction. Refresh, form events and global-map
 * events then change Step and call ScheduleStep. ScheduleStep dispatches on Step to a Set…Step
 * method, which stores PopupParams, tells the wizard UI manager which step to show, and may open
 * or close forms or move the sector view. Most of these popups carry a WizardCallback that sets
 * the next Step and schedules it, so clicks chain the steps until Outro moves to FinalStep.
 */
#region using
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Quests;
#endregion

namespace Assets.ViewModel.Controls.Wizard
{
    public class IntroWizardContext : BaseWizardContext
    {
        /// <summary>
        /// Sector building that the SectorBuilding step pans to and opens. SetTargetBuildingId sets
        /// it, and stores -1 when the sector has no building of the quest's type.
        /// </summary>
        private long _buildingId;
        /// <summary>
        /// Prototype id of the tracked quest. Comparing it with 200101 picks the first-quest text,
        /// shade, assistant and sound, and tells the reward step whether to switch to quest 200102.
        /// </summary>
        private long _questPrototype;

        /// <summary>
        /// Starts with Step, PrevStep and both remembered forms at None.
        /// </summary>
        public IntroWizardContext() { ResetWizard(); }

        /// <summary>
        /// CheckWizardState must run first, because it sets State, _questPrototype and Step from
        /// the user's quests before the base SetWizardInitialStep is called.
        /// </summary>
        protected override void Initialize(UserReadContext user)
        {
            CheckWizardState(user);
            SetWizardInitialStep();
        }

        /// <summary>
        /// Listens for quest state changes, which Refresh checks for completion of the tracked
        /// quest.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // In quests navigation after the building info form has closed, refresh leaves the
            // current popup as it is.
            if (Step == WizardStep.SectorNavigationQuests && LastClosedForm == FormType.BuildingInfoForm) { return; }

            var questState = GetQuestState(user);
            if (questState == null) { return; }

            // The tracked quest completed during a boost step. For 200101 the current popup
            // callback runs as if clicked. For the other quest the step jumps to quests
            // navigation, the callback is cleared so it cannot fire later, and the action panel is
            // requested off.
            if (questState.StateId == QuestStateId.Completed && (Step == WizardStep.BuildingInfoBoost || Step == WizardStep.SectorActionPanelBoost))
            {
                if (questState.PrototypeId == 200101) { Parameters.WizardCallback.Invoke(); }
                else
                {
                    Step = WizardStep.SectorNavigationQuests;
                    Parameters.WizardCallback = null;
                    ScheduleStep();
                    AppViewModel.MainScene.Context.Wizard.RequestActionPanelState(false);
                }
            }

            // Every other refresh re-applies the current step's popup and UI state.
            ScheduleStep();
        }

        public override void RefreshWizard() { MarkAsDirty(); }

        public sealed override void ResetWizard()
        {
            Step = WizardStep.None;
            PrevStep = WizardStep.None;
            LastOpenedForm = FormType.None;
            LastClosedForm = FormType.None;
        }

        /// <summary>
        /// Unlike ResetWizard, this leaves Step and the remembered forms alone. It only clears
        /// ExpectedForm and raises OnFinished if a handler is attached.
        /// </summary>
        private void DisableWizard()
        {
            ExpectedForm = FormType.None;
            if (OnFinished != null) { OnFinished(); }
        }

        /// <summary>
        /// Any form opening during Outro ends the wizard. Otherwise it records the last opened or
        /// closed form of the three tracked types. Refresh reads the closed form, and the boost and
        /// quest steps read the opened one to decide whether to open a form.
        /// </summary>
        protected override void RefreshByFormsState(IFormState state)
        {
            if (state.IsOpened && Step == WizardStep.Outro)
            {
                DisableWizard();
                return;
            }

            switch (state.Type)
            {
                case FormType.BuildingInfoForm:
                    if (state.IsOpened)
                    {
                        LastOpenedForm = FormType.BuildingInfoForm;
                        // Opening building info reschedules. In the OpenedBuildingInfo step this
                        // runs SetBuildStep, which moves on to a boost step.
                        ScheduleStep();
                    }
                    else { LastClosedForm = FormType.BuildingInfoForm; }
                    break;
                case FormType.QuestsForm:
                    if (state.IsOpened) { LastOpenedForm = FormType.QuestsForm; }
                    else { LastClosedForm = FormType.QuestsForm; }
                    break;
                case FormType.QuestInfoForm:
                    if (state.IsOpened) { LastOpenedForm = FormType.QuestInfoForm; }
                    else { LastClosedForm = FormType.QuestInfoForm; }
                    break;
            }
        }

        /// <summary>
        /// Switching to the global map while on quests navigation ends the wizard.
        /// </summary>
        protected override void RefreshByGlobalMapState(bool mode) { if (mode && Step == WizardStep.SectorNavigationQuests) { DisableWizard(); } }

        /// <summary>
        /// Quest 200101 takes priority, and 200102 is only looked up when 200101 has no state.
        /// State is assigned even when the lookup returns null. If neither quest has a state, Step
        /// is not changed.
        /// </summary>
        public void CheckWizardState(UserReadContext user)
        {
            var state = user.Quests.GetStateByPrototype(200101);
            State = new UserRef<QuestState>(user, state);

            if (state != null)
            {
                SetStateByQuest(user, 200101, state);
            }
            else
            {
                state = user.Quests.GetStateByPrototype(200102);
                State = new UserRef<QuestState>(user, state);

                if (state != null)
                {
                    SetStateByQuest(user, 200102, state);
                }
            }
        }

        /// <summary>
        /// Step comes from the quest argument, not from _questPrototype. Example: 200102 not
        /// completed with a building under construction gives SectorActionPanelBoost. With nothing
        /// under construction it gives SectorBuilding, and the target building is resolved. Any
        /// completed quest gives SectorNavigationQuests.
        /// </summary>
        private void SetStateByQuest(UserReadContext user, int quest, QuestState state)
        {
            _questPrototype = state.PrototypeId;

            if (state.StateId != QuestStateId.Completed)
            {
                var building = user.Sector.GetBuildingInConstructionProgress(true);
                if (building.Length != 0) { Step = quest == 200101 ? WizardStep.BuildingInfoBoost : WizardStep.SectorActionPanelBoost; }
                else
                {
                    Step = WizardStep.SectorBuilding;
                    SetTargetBuildingId(user);
                }
            }
            else { Step = WizardStep.SectorNavigationQuests; }
        }

        /// <summary>
        /// Reads the building type required by the tracked quest's first completion, looks up its
        /// static object type, and stores the id of the first sector building with that type id.
        /// </summary>
        private void SetTargetBuildingId(UserReadContext user)
        {
            var buildingId = GetQuestState(user).Completions[0].ByBuilding.SotId;
            var data = StaticData.GetObjectType(buildingId);
            var building = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == data.Id);
            if (building != null) { _buildingId = building.Id; }
            else { _buildingId = -1L; }
        }

        /// <summary>
        /// Steps without a case, such as None and FinalStep, leave everything unchanged.
        /// </summary>
        private void ScheduleStep()
        {
            switch (Step)
            {
                case WizardStep.SectorBuilding: SetSectorStep(); break;
                case WizardStep.OpenedBuildingInfo: SetBuildStep(); break;
                case WizardStep.SectorActionPanelBoost: SetActionPanelStep(); break;
                case WizardStep.BuildingInfoBoost: SetBoostStep(); break;
                case WizardStep.SectorNavigationQuests: SetQuestStep(); break;
                case WizardStep.Reward: SetRewardStep(); break;
                case WizardStep.PreRecommendedQuest: SetPreRecommendedQuestStep(); break; 
                case WizardStep.RecommendedQuest: SetRecommendedQuestStep(); break; 
                case WizardStep.QuestInfo: SetQuestInfoStep(); break;
                // Closes forms and shows the closing popup. Its callback sets FinalStep, which has
                // no case here, so the chain ends after it.
                case WizardStep.Outro:
                    {
                        AppViewModel.Forms.Close();
                        SetParamters(new PopupParams
                        {
                            WizardCallback = () =>
                            {
                                Step = WizardStep.FinalStep;
                                PrevStep = WizardStep.QuestInfo;
                                ScheduleStep();
                            },
                            ShowClickableBlocker = true,
                            ShowFullShade = true,
                            ShowNavigation = true,
                            ShowAssistant = true,
                            ShowNextButton = true,
                            NavArrowType = WizardPopupContext.ArrowType.Right,
                            NeedPlaySound = true,
                            Text = Localizer.Instance.Localize("controls-wizardPopup-outro")
                        });
                        AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
                        break;
                    }
            }
        }

        #region Quest#2

        /// <summary>
        /// Moves tracking to quest 200102. _buildingId is looked up by type through
        /// SetTargetBuildingId when the quest state exists.
        /// </summary>
        private void SwitchQuest(UserReadContext user)
        {
            var state = user.Quests.GetStateByPrototype(200102);
            State = new UserRef<QuestState>(user, state);

            if (state != null) { _questPrototype = state.PrototypeId; SetTargetBuildingId(user); }
            else { _buildingId = 1L; }
        }

        #endregion

        #region Quest#1

        private void SetParamters(PopupParams parameters)
        {
            Parameters = parameters;
        }

        private void RefreshPoup() { AppViewModel.MainScene.Context.Wizard.RefreshPopup(); }

        /// <summary>
        /// Jumps straight to a step and shows it. The reward callback uses it to go to Outro or
        /// PreRecommendedQuest.
        /// </summary>
        public override void SetWizardStep(WizardStep step)
        {
            Step = step;
            ScheduleStep();
        }

        /// <summary>
        /// The callback restarts the chain at SectorBuilding, with PrevStep marking that it came
        /// from quest info.
        /// </summary>
        private void SetQuestInfoStep()
        {
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    PrevStep = WizardStep.QuestInfo;
                    Step = WizardStep.SectorBuilding;
                    ScheduleStep();
                },
                LockUi = true,
                ShadeUi = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ResetShadeAfterClick = true,
                ShowSkipButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.QuestInfo);
        }

        /// <summary>
        /// Closes forms synchronously before building the popup, then pans the sector to
        /// _buildingId. Full shade, assistant, sound and the startBuild text appear only for quest
        /// 200101. The callback sets OpenedBuildingInfo before opening BuildingInfoForm, so the
        /// form-opened event schedules SetBuildStep.
        /// </summary>
        private void SetSectorStep()
        {
            AppViewModel.Forms.CloseSync();

            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    Step = WizardStep.OpenedBuildingInfo;
                    UserRef<SceneObject> building;
                    using (var u = AppModel.ReadUser())
                    {
                        var buildingObject = u.Sector.GetBuilding(_buildingId);
                        building = UserRef.Make(u, buildingObject);
                    }
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm,
                                            new BuildingInfoContext.State(building));
                },
                LockUi = true,
                ShadeUi = true,
                ShowFullShade = _questPrototype == 200101L,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = _questPrototype == 200101L,
                ShowNextButton = true,
                ResetSelectionAreaAfterClick = true,
                ShowSkipButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = _questPrototype == 200101L,
                Text = _questPrototype == 200101L ? Localizer.Instance.Localize("controls-wizardPopup-startBuild") : string.Empty
            });

            AppViewModel.MainScene.Context.Sector.MoveToBuilding(_buildingId);
        }

        /// <summary>
        /// Records OpenedBuildingInfo as PrevStep and picks the boost step from the tracked quest:
        /// 200101 gives BuildingInfoBoost, any other gives SectorActionPanelBoost. It does not
        /// schedule that step, and this popup has no callback, so the boost popup only appears on a
        /// later Refresh or SetWizardStep.
        /// </summary>
        private void SetBuildStep()
        {
            PrevStep = Step;
            var state = GetQuestState(State).PrototypeId;
            Step = state == 200101 ? WizardStep.BuildingInfoBoost : WizardStep.SectorActionPanelBoost;
            SetParamters(new PopupParams
            {
                LockUi = true,
                ShadeUi = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ResetShadeAfterClick = true,
                ResetSelectionAreaAfterClick = true,
                ShowSkipButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.OpenedBuildingInfo);
        }

        /// <summary>
        /// The callback moves to quests navigation and shows that popup before closing forms
        /// synchronously.
        /// </summary>
        private void SetBoostStep()
        {
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    PrevStep = WizardStep.BuildingInfoBoost;
                    Step = WizardStep.SectorNavigationQuests;
                    ScheduleStep();
                    AppViewModel.Forms.CloseSync();
                },
                LockUi = true,
                ShadeUi = true,
                ShowFullShade = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowSkipButton = true,
                ResetShadeAfterClick = true,
                ResetSelectionAreaAfterClick = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-boostBuildFromBuildingInfo")
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.BuildingInfoBoost);

            // When no tracked form has been opened yet, for example when CheckWizardState started
            // the wizard at this step, it opens building info for the first building under
            // construction.
            if (LastOpenedForm == FormType.None)
            {
                UserRef<SceneObject> building;
                using (var u = AppModel.ReadUser())
                {
                    var buildings = u.Sector.GetBuildingInConstructionProgress(true);
                    building = UserRef.Make(u, buildings[0]);
                }
                AppViewModel.Forms.Open(FormType.BuildingInfoForm,
                                        new BuildingInfoContext.State(building));
            }
        }

        private void SetActionPanelStep()
        {
            // Closes forms, shows the action-panel boost popup, and then requests the action panel
            // on.
            AppViewModel.Forms.Close();
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    // Step is set before the purchase, so the ScheduleStep run on success shows
                    // the quests navigation popup. The boost targets the building of the first
                    // worker.
                    Step = WizardStep.SectorNavigationQuests;
                    UserRef<SceneObject> building;
                    using (var u = AppModel.ReadUser())
                    {
                        var worker = u.Workers.Workers[0];
                        building = new UserRef<SceneObject>(u, worker.BuildingObject);
                    }
                    new Assets.Model.Gameplay.Shop.Commands.BuyBoostCmd(BoostTypeId.InstantBuilding, building, null)
                            .IfOk(cmd =>
                                      {
                                          RefreshPoup();
                                          Parameters.WizardCallback = null;
                                          ScheduleStep();
                                          AppViewModel.MainScene.Context.Wizard.RequestActionPanelState(false);
                                      })
                            .Execute();
                },
                LockUi = true,
                ShadeUi = true,
                ShowFullShade = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowSkipButton = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-boostBuildFromActionPanel")
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorActionPanelBoost);
            AppViewModel.MainScene.Context.Wizard.RequestActionPanelState(true);
        }

        /// <summary>
        /// Clears ExpectedForm. The callback schedules Reward before opening QuestsForm.
        /// </summary>
        private void SetQuestStep()
        {
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    Step = WizardStep.Reward;
                    ScheduleStep();
                    AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State());
                },
                LockUi = true,
                ShadeUi = true,
                ShowFullShade = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowAssistant = true,
                ShowNextButton = true,
                ShowSkipButton = true,
                ResetShadeAfterClick = true,
                ResetSelectionAreaAfterClick = true,
                NavArrowType = WizardPopupContext.ArrowType.Right,
                NeedPlaySound = true,
                Text = Localizer.Instance.Localize("controls-wizardPopup-questFinishedGetReward"),
            });
            ExpectedForm = FormType.None;
            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.SectorNavigationQuests);
        }

        private void SetRewardStep()
        {
            // After the first quest the callback switches tracking to 200102. If 200102 is already
            // completed it goes to Outro, otherwise to PreRecommendedQuest. SetWizardStep runs
            // while the user read scope is still open.
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    using (var u = AppModel.ReadUser())
                    {
                        if (_questPrototype == 200101L) { SwitchQuest(u); }
                        var selectedState = GetQuestState(u);
                        if (selectedState.PrototypeId == 200102 && selectedState.StateId == QuestStateId.Completed) { SetWizardStep(WizardStep.Outro); }
                        else { SetWizardStep(WizardStep.PreRecommendedQuest); }
                    }

                },
                LockUi = true,
                ShadeUi = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowSkipButton = true,
                ResetShadeAfterClick = true,
                ResetSelectionAreaAfterClick = true,
                NavArrowType = WizardPopupContext.ArrowType.Top,
                Text = string.Empty
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.Reward);
        }

        /// <summary>
        /// The callback goes to QuestInfo. QuestsForm is opened only if it was not the last form
        /// opened.
        /// </summary>
        private void SetRecommendedQuestStep()
        {
            SetParamters(new PopupParams
            {
                WizardCallback = () =>
                {
                    Step = WizardStep.QuestInfo;
                    ScheduleStep();
                },
                LockUi = true,
                ShadeUi = true,
                EnableSelectionArea = true,
                ShowNavigation = true,
                ShowSkipButton = true,
                Text = string.Empty
            });

            AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.RecommendedQuest);
            
            if (LastOpenedForm != FormType.QuestsForm) { AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State()); }
        }

        /// <summary>
        /// Unlike the other steps, this one sets no UI manager step and refreshes the popup
        /// directly, after opening QuestsForm if needed. The callback goes to QuestInfo.
        /// </summary>
        private void SetPreRecommendedQuestStep()
        {
            SetParamters(new PopupParams
                                  {
                                      WizardCallback = () =>
                                                           {
                                                               Step = WizardStep.QuestInfo;
                                                               ScheduleStep();
                                                           },
                                      LockUi = true,
                                      ShadeUi = true,
                                      ShowFullShade = true,
                                      EnableSelectionArea = true,
                                      ShowNavigation = true,
                                      ShowAssistant = true,
                                      ShowNextButton = true,
                                      ShowSkipButton = true,
                                      NeedPlaySound = true,
                                      Text =
                                          Localizer.Instance.Localize("controls-wizardPopup-recommendedQuest")
                                  });

            if (LastOpenedForm != FormType.QuestsForm) { AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State()); }

            AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        #endregion
    }
}
