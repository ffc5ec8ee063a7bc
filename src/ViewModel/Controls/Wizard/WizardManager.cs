/*
 * Picks which tutorial wizard runs, keeps one cached context per WizardType and drives the wizard
 * popup. Init subscribes to form-state and sector-view changes, then either starts the Intro
 * wizard behind a locked, shaded popup or opens the first-deposit pack form. Every later form
 * change goes through CheckOpenedForm, which weighs quest, stat, skill and technology data plus
 * the in-memory OpenedUI flags before calling SetWizard and giving the new context its first step.
 * SetWizard first disables the current wizard and wires the context's OnFinished back to
 * DisableCurrentWizard, so a finishing context closes the popup and clears the active type once no
 * cached context stays enabled. ResetWizardManager undoes Init.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Forms.AllianceMission;
namespace Assets.ViewModel.Controls.Wizard
{
  using Assets.Model;
  using Assets.Model.Common.Localization;
  using Assets.Model.Gameplay;
  using Assets.Model.Gameplay.Quests;
  using Assets.Model.Gameplay.Quests.Data;
  using Assets.Model.Gameplay.Skills;
  using Assets.ViewModel.Common.Contextes;
  using Assets.ViewModel.Common.Contextes.Core;
  using Assets.ViewModel.Common.Navigation;
  using Assets.ViewModel.Base.Forms.AggressivePackItems;
  using Assets.ViewModel.Forms.Questinfo;
  using Assets.ViewModel.Forms.ScientificCenter;
  using Assets.ViewModel.Forms.UserInfo;
  using Assets.ViewModel.Popups;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class WizardManager : RefreshableContext
  {
    /// <summary>
    /// Created lazily by Utils with this manager; ResetWizardManager nulls it so the next access
    /// builds a new one.
    /// </summary>
    private WizardUtils _utils;
    /// <summary>
    /// One context per wizard type, added by SetWizard from WizardsProvider on first use and reused
    /// on later calls; EnableChildren and DisableChildren walk it to switch contexts on and off.
    /// </summary>
    public readonly Dictionary<WizardType, BaseWizardContext> CachedWizards = new Dictionary<WizardType, BaseWizardContext>();
    public readonly WizardsProvider WizardsProvider = new WizardsProvider();
    public readonly WizardUImanager UImanager = new WizardUImanager();
    /// <summary>
    /// In-memory first-visit flags that keep CheckOpenedForm and CheckGlobalMapState from starting
    /// the same assistant twice; every key those handlers index is seeded here, and
    /// ResetWizardManager does not clear them.
    /// </summary>
    public readonly Dictionary<FirstVisitedElements, bool> OpenedUI = new Dictionary<FirstVisitedElements, bool>()
    {
      {
        FirstVisitedElements.UnitShop,
        false
      },
      {
        FirstVisitedElements.UserInfo,
        false
      },
      {
        FirstVisitedElements.BlackMarket,
        false
      },
      {
        FirstVisitedElements.BlackMarketHospital,
        false
      },
      {
        FirstVisitedElements.ScientificCenter,
        false
      },
      {
        FirstVisitedElements.GlobalMap,
        false
      },
      {
        FirstVisitedElements.Embassy,
        false
      },
      {
        FirstVisitedElements.DailyQuests,
        false
      },
      {
        FirstVisitedElements.QuestsForm,
        false
      },
      {
        FirstVisitedElements.HospitalForm,
        false
      },
      {
        FirstVisitedElements.Obelisk,
        false
      }
    };
    private IContext _wizardContext;

    public event Action OnRefresh;

    public event Action OnInitialized;

    public event Action<bool> ActionPanelStateRequested;

    public WizardUtils Utils => this._utils ?? (this._utils = new WizardUtils(this));

    public bool Initialized { get; private set; }

    /// <summary>
    /// The main scene's current wizard, for callers that hold no manager.
    /// </summary>
    public static WizardProviderBase Wizards => AppViewModel.Wizard.WizardsProvider;

    public BaseWizardContext ActiveWizard { get; private set; }

    public WizardType ActiveWizardType { get; private set; }

    /// <summary>
    /// ActiveWizard is not cleared when a wizard finishes, so Enabled is checked too: a finished
    /// context stays referenced but counts as inactive.
    /// </summary>
    public bool HasAnActiveWizard => this.ActiveWizard != null && this.ActiveWizard.Enabled;

    /// <summary>
    /// Assumes Parameters is set whenever ActiveWizard is; true while the current step shows the
    /// assistant or shades the UI, whether or not the wizard is still enabled.
    /// </summary>
    public bool IsPopupShown
    {
      get
      {
        return this.ActiveWizard != null && (this.ActiveWizard.Parameters.ShowAssistant || this.ActiveWizard.Parameters.ShadeUi);
      }
    }

    /// <summary>
    /// Returns without effect while the app model is inactive, and throws on a second call until
    /// ResetWizardManager clears Initialized; the two subscriptions made here are the ones
    /// ResetWizardManager removes.
    /// </summary>
    public void Init()
    {
      if (!AppModel.IsActive)
        return;
      if (this.Initialized)
        throw new InvalidOperationException("WizardManager cannot be initialized twice");
      this.Initialized = true;
      AppViewModel.MainScene.Context.SectorActive.OnChange += new NotifyPropertyChanged(this.CheckGlobalMapState);
      AppViewModel.Forms.OnFormStateChanged += new Action<IFormState>(this.CheckOpenedForm);
      using (UserReadContext user = AppModel.ReadUser())
      {
        bool startingQuestOpened = user.Quests.OpenedStates.Any<QuestState>(q =>
        {
          if (q.PrototypeId != FluentQuestId.BuildFarm)
            return q.PrototypeId == FluentQuestId.BuildMine;
          return true;
        });
        bool otherFluentQuestCompleted = user.Quests.CompletedFluentQuests.Any<int>(q => q != 101 && q != 102);
        DateTime? prevSignInTime = user.Experience.PrevSignInTime;
        // Intro runs for a user with no previous sign-in, or with a BuildFarm or BuildMine quest
        // open and no completed fluent quest besides 101 and 102. Example: sign-in time set,
        // BuildFarm open, completed fluent quests {101}: the second test holds and Intro starts;
        // with {101, 105} it fails and the else branch runs.
        if (!prevSignInTime.HasValue || startingQuestOpened && !otherFluentQuestCompleted)
        {
          this.SetWizard(user, WizardType.Intro);
          user.Dispose();
          // Intro opens with a locked, fully shaded popup without text, opened synchronously
          // rather than through RefreshPopup.
          this.ActiveWizard.Parameters = new PopupParams()
          {
            LockUi = true,
            ShowFullShade = true,
            Text = string.Empty
          };
          AppViewModel.Popups.OpenSync(PopupType.WizardPopup, null);
        }
        else
        {
          // Returning users get no wizard here, only the aggressive pack form, and only when a
          // first-deposit quest state exists.
          QuestState firstDepositState = user.Quests.GetFirstDepositState();
          if (firstDepositState != null)
            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State());
        }
      }
      // OnInitialized fires after either branch, but not on the early return or the exception
      // above.
      Action onInitialized = this.OnInitialized;
      if (onInitialized == null)
        return;
      onInitialized();
    }

    protected override void Refresh(UserReadContext user)
    {
    }

    /// <summary>
    /// With an empty cache only ActiveWizard, if any, is enabled. Otherwise the cached context
    /// matching ActiveWizardType becomes ActiveWizard and is enabled if it is not already, and
    /// every other cached context is disabled, so this pass leaves at most one cached context
    /// enabled.
    /// </summary>
    protected override void EnableChildren()
    {
      if (this.CachedWizards.Count == 0)
      {
        if (this.ActiveWizard == null)
          return;
        this._wizardContext = this.ActiveWizard;
        this._wizardContext.Enable();
      }
      else
      {
        foreach (WizardType key in this.CachedWizards.Keys)
        {
          if (key == this.ActiveWizardType)
          {
            this.ActiveWizard = this.CachedWizards[key];
            if (!this.ActiveWizard.Enabled)
            {
              this._wizardContext = this.ActiveWizard;
              this._wizardContext.Enable();
            }
          }
          else
          {
            this._wizardContext = this.CachedWizards[key];
            this._wizardContext.Disable();
          }
        }
      }
    }

    /// <summary>
    /// Disables every cached context, or ActiveWizard alone when nothing is cached.
    /// </summary>
    protected override void DisableChildren()
    {
      if (this.CachedWizards.Count == 0)
      {
        if (this.ActiveWizard == null)
          return;
        ((IContext) this.ActiveWizard).Disable();
      }
      else
      {
        foreach (WizardType key in this.CachedWizards.Keys)
        {
          this.ActiveWizard = this.CachedWizards[key];
          ((IContext) this.ActiveWizard).Disable();
        }
      }
    }

    /// <summary>
    /// Does nothing without an enabled wizard; if no popup or a different one is open it opens
    /// WizardPopup, and if WizardPopup is already open it raises OnRefresh instead of opening it
    /// again.
    /// </summary>
    public void RefreshPopup()
    {
      if (!this.HasAnActiveWizard)
        return;
      PopupType? openedPopupType = AppViewModel.Popups.OpenedPopupType;
      if (!openedPopupType.HasValue || openedPopupType.Value != PopupType.WizardPopup)
        AppViewModel.Popups.Open(PopupType.WizardPopup, null);
      else
        this.RaiseOnRefresh();
    }

    public void ClosePopup()
    {
      AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
    }

    /// <summary>
    /// No tutorial runs on the alliance mission form, so its tabs switch freely.
    /// </summary>
    public static void HandleAllianceMissionTab(AllianceMissionContext.Tab tab)
    {
    }

    /// <summary>
    /// True only when WizardPopup is the open popup and IsPopupShown holds, so a wizard popup
    /// showing neither assistant nor shade counts as not shown.
    /// </summary>
    public bool CheckIfWizardIsShown()
    {
      PopupType? openedPopupType = AppViewModel.Popups.OpenedPopupType;
      if (openedPopupType.HasValue)
      {
        PopupType popupType = openedPopupType.Value;
        return popupType == PopupType.WizardPopup && this.IsPopupShown;
      }
      return false;
    }

    /// <summary>
    /// Closes WizardPopup synchronously first, even with no active wizard. Removing the OnFinished
    /// handler balances the one SetWizard adds, so repeated SetWizard calls on the same cached
    /// context do not stack handlers.
    /// </summary>
    public void DisableCurrentWizard()
    {
      AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
      if (this.ActiveWizard == null)
      {
        this.RaiseOnRefresh();
      }
      else
      {
        this.ActiveWizard.OnFinished -= new Action(this.DisableCurrentWizard);
        // Step is reset so a reused cached context does not come back at its old step.
        this.ActiveWizard.Step = WizardStep.None;
        this._wizardContext = this.ActiveWizard;
        this._wizardContext.Disable();
        this.RaiseOnRefresh();
        // ActiveWizardType and the provider's current type are cleared only when no cached context
        // is still enabled; ActiveWizard keeps its reference either way.
        if (this.CachedWizards.Count<KeyValuePair<WizardType, BaseWizardContext>>(w => w.Value.Enabled) != 0)
          return;
        this.ActiveWizardType = WizardType.None;
        this.WizardsProvider.ResetCurrentType();
      }
    }

    /// <summary>
    /// DisableCurrentWizard runs while ActiveWizard is still set, so that context is unsubscribed
    /// and disabled before the references are dropped. Clearing Initialized lets Init run again,
    /// while OpenedUI keeps its flags.
    /// </summary>
    public void ResetWizardManager()
    {
      this.DisableCurrentWizard();
      AppViewModel.Forms.OnFormStateChanged -= new Action<IFormState>(this.CheckOpenedForm);
      AppViewModel.MainScene.Context.SectorActive.OnChange -= new NotifyPropertyChanged(this.CheckGlobalMapState);
      this._utils = null;
      this.CachedWizards.Clear();
      this.Initialized = false;
      this.ActiveWizard = null;
      this.ActiveWizardType = WizardType.None;
      this.WizardsProvider.ResetCurrentType();
    }

    /// <summary>
    /// Only forwards the request to ActionPanelStateRequested subscribers; nothing here tracks the
    /// panel state.
    /// </summary>
    public void RequestActionPanelState(bool opened)
    {
      Action<bool> panelStateRequested = this.ActionPanelStateRequested;
      if (panelStateRequested == null)
        return;
      panelStateRequested(opened);
    }

    /// <summary>
    /// Always disables the current wizard first. The new type is stored before the lookup, so if
    /// WizardsProvider returns null the method returns with ActiveWizardType changed while
    /// ActiveWizard still points at the previous, now disabled, context.
    /// </summary>
    public void SetWizard(UserReadContext user, WizardType type)
    {
      this.DisableCurrentWizard();
      this.ActiveWizardType = type;
      if (!this.CachedWizards.ContainsKey(this.ActiveWizardType))
      {
        BaseWizardContext wizard = this.WizardsProvider.GetWizard(user, type);
        if (wizard == null)
          return;
        this.CachedWizards.Add(this.ActiveWizardType, wizard);
        this.ActiveWizard = wizard;
        // Both paths subscribe DisableCurrentWizard, so a context raising OnFinished is torn down
        // through the manager.
        this.ActiveWizard.OnFinished += new Action(this.DisableCurrentWizard);
      }
      else
      {
        this.ActiveWizard = this.CachedWizards[type];
        this.ActiveWizard.OnFinished += new Action(this.DisableCurrentWizard);
      }
      // The provider's current wizard is set before enabling, and Enable is skipped for a context
      // that is already enabled.
      this.WizardsProvider.SetCurrent(type, this.ActiveWizard);
      if (this.ActiveWizard.Enabled)
        return;
      ((IContext) this.ActiveWizard).Enable();
    }

    /// <summary>
    /// Runs for every form state change and acts only on openings. Each branch decides from user
    /// data and OpenedUI whether to start a wizard, calls SetWizard inside a user read, then sets
    /// the context's first step.
    /// </summary>
    private void CheckOpenedForm(IFormState state)
    {
      switch (state.Type)
      {
        case FormType.QuestInfoForm:
          // Quest info only switches wizards while some wizard is already active; the quest's
          // prototype id picks the type, and an unlisted id leaves everything as it is.
          if (!state.IsOpened || this.ActiveWizardType == WizardType.None)
            break;
          if (!(state.GetRootContextState() is QuestInfoContext.State questInfoState))
            break;
          WizardType wizardTypeByQuest;
          using (UserReadContext user = AppModel.ReadUser())
          {
            wizardTypeByQuest = this.GetWizardTypeByQuest(questInfoState.QuestState.Get(user).PrototypeId);
            if (wizardTypeByQuest != WizardType.None)
              this.SetWizard(user, wizardTypeByQuest);
          }
          if (wizardTypeByQuest == WizardType.None)
            break;
          // The context receives the QuestState reference from the form state after the user read
          // has been disposed.
          this.ActiveWizard.SetQuestState(questInfoState.QuestState);
          break;
        case FormType.BlackMarketForm:
          if (!state.IsOpened || this.ActiveWizardType == WizardType.BlackMarket)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            // Skipped once fluent quest 121 is completed or the black market was already visited;
            // a break inside a using leaves the switch and disposes the read.
            if (user.Quests.CompletedFluentQuests.Contains<int>(121) || this.OpenedUI[FirstVisitedElements.BlackMarket])
              break;
            this.SetWizard(user, WizardType.BlackMarket);
          }
          this.ActiveWizard.SetWizardStep(WizardStep.BlackMarketForm);
          this.OpenedUI[FirstVisitedElements.BlackMarket] = true;
          break;
        case FormType.HospitalForm:
          if (!state.IsOpened || this.OpenedUI[FirstVisitedElements.HospitalForm])
            break;
          bool isWizardCompleted;
          using (UserReadContext user = AppModel.ReadUser())
          {
            // Gated on IsWizardCompleted for the Hospital kind; AddCompletedWizardCmd for that
            // kind runs right after the first step is set, before the user goes through any step.
            isWizardCompleted = user.Quests.IsWizardCompleted(WizardKindId.Hospital);
            if (!isWizardCompleted)
              this.SetWizard(user, WizardType.Hospital);
          }
          if (!isWizardCompleted)
          {
            this.OpenedUI[FirstVisitedElements.BlackMarketHospital] = true;
            this.ActiveWizard.SetWizardStep(WizardStep.Hospital);
            new AddCompletedWizardCmd(new WizardKindId[1]
            {
              WizardKindId.Hospital
            }).Execute();
            break;
          }
          break;
        case FormType.ScientificCenterForm:
          if (!state.IsOpened || this.OpenedUI[FirstVisitedElements.ScientificCenter])
            break;
          // If the scientific wizard is already running, the visit is only recorded.
          if (this.ActiveWizardType == WizardType.Scientific)
          {
            this.OpenedUI[FirstVisitedElements.ScientificCenter] = true;
            break;
          }
          ScientificCenterContext.State scientificCenterState = state.GetRootContextState() as ScientificCenterContext.State;
          // When the form opens on the Info tab the wizard is still set up below, but it gets no
          // step and the visit stays unrecorded.
          bool opensInfoTab = scientificCenterState != null && scientificCenterState.TabToOpen == ScientificCenterContext.Tab.Info;
          bool active;
          using (UserReadContext user = AppModel.ReadUser())
          {
            // Once HasActiveTechnology(1058, 1) is true, no scientific wizard starts from this
            // form.
            active = user.Technologies.HasActiveTechnology(1058, 1);
            if (!active)
              this.SetWizard(user, WizardType.Scientific);
          }
          if (!active && !this.OpenedUI[FirstVisitedElements.ScientificCenter] && !opensInfoTab)
          {
            this.ActiveWizard.SetWizardStep(WizardStep.TechTreeAssistantOnly);
            this.OpenedUI[FirstVisitedElements.ScientificCenter] = true;
            break;
          }
          break;
        case FormType.UserInfoForm:
          if (!state.IsOpened || this.ActiveWizardType == WizardType.PersonalSettings || this.OpenedUI[FirstVisitedElements.UserInfo])
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            // Only the player's own profile starts the personal settings guide; another user's
            // profile, or a form without UserInfoContext state, leaves the flag unset.
            if (!(state.GetRootContextState() is UserInfoContext.State userInfoState) || userInfoState.UserId != user.Id)
              break;
            if (!user.Quests.CompletedFluentQuests.Contains<int>(123))
            {
              this.SetWizard(user, WizardType.PersonalSettings);
              this.OpenedUI[FirstVisitedElements.UserInfo] = true;
              user.Dispose();
              // Step is assigned directly instead of through SetWizardStep, so no step method is
              // invoked here; the troops and obelisk branches do the same.
              this.ActiveWizard.Step = WizardStep.PersonalSettingsAssistantOnly;
              break;
            }
            break;
          }
        case FormType.UnitShopForm:
          if (!state.IsOpened || this.ActiveWizardType == WizardType.Troops || this.OpenedUI[FirstVisitedElements.UnitShop])
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            if (!user.Quests.CompletedFluentQuests.Contains<int>(109))
            {
              this.SetWizard(user, WizardType.Troops);
              user.Dispose();
              this.OpenedUI[FirstVisitedElements.UnitShop] = true;
              this.ActiveWizard.Step = WizardStep.UnitShopAssistantOnly;
              break;
            }
            break;
          }
        case FormType.ObeliskForm:
          if (this.OpenedUI[FirstVisitedElements.Obelisk] || !state.IsOpened)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            Skill skill = user.Skills.Get().FirstOrDefault<Skill>(s => s.TypeId == 1);
            // The obelisk guide needs no skill with TypeId 1, nothing being researched and a
            // non-zero skill point count.
            if (!user.Skills.CheckIsSkillResearching() && skill == null && user.Skills.Points != 0)
            {
              this.SetWizard(user, WizardType.Obelisk);
              this.ActiveWizard.Step = WizardStep.ObeliskTreeElement;
              this.OpenedUI[FirstVisitedElements.Obelisk] = true;
              break;
            }
            break;
          }
        case FormType.EmbassyForm:
          if (!state.IsOpened || this.ActiveWizardType == WizardType.JoinAlliance || this.OpenedUI[FirstVisitedElements.Embassy])
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            if (!user.Quests.CompletedFluentQuests.Contains<int>(122))
            {
              this.SetWizard(user, WizardType.JoinAlliance);
              user.Dispose();
              this.ActiveWizard.SetWizardStep(WizardStep.JoinAllianceAssistantOnly);
              this.OpenedUI[FirstVisitedElements.Embassy] = true;
              break;
            }
            break;
          }
        case FormType.DailyQuestsForm:
          if (!state.IsOpened || this.OpenedUI[FirstVisitedElements.DailyQuests])
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            double dailyQuestsCompleted = user.Stats.GetValue(Assets.Model.Gameplay.Quests.Completions.StatsTypeId.DailyQuestCompleted);
            double allianceDailyQuestsCompleted = user.Stats.GetValue(Assets.Model.Gameplay.Quests.Completions.StatsTypeId.AllianceDailyQuestCompleted);
            // Stats are doubles, so values at or below double.Epsilon count as zero: the guide
            // starts only for a player with no completed daily or alliance daily quest and none in
            // progress. Here the flag is set before SetWizard, unlike the other branches.
            if (dailyQuestsCompleted <= double.Epsilon && allianceDailyQuestsCompleted <= double.Epsilon && !user.Quests.DailyQuestsInProgres())
            {
              this.OpenedUI[FirstVisitedElements.DailyQuests] = true;
              this.SetWizard(user, WizardType.DailyQuests);
              user.Dispose();
              this.ActiveWizard.SetWizardStep(WizardStep.DailyQuest);
              break;
            }
            break;
          }
        case FormType.QuestsForm:
          // While the Intro wizard is active, the quests form leaves it alone unless its step is
          // Outro.
          if (!state.IsOpened || this.Utils.IntroWizardActive && this.ActiveWizard.Step != WizardStep.Outro)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            bool allTutorialQuestsCompleted = user.Quests.GetCompletedQuests().FirstOrDefault<QuestState>(q => q.PrototypeId == FluentQuestId.FinishAllTutorial) != null;
            // DefaultWizard starts while fluent quest 184 is not completed, and again once the
            // FinishAllTutorial quest is completed.
            if (!user.Quests.CompletedFluentQuests.Contains<int>(184) || allTutorialQuestsCompleted)
            {
              this.SetWizard(user, WizardType.DefaultWizard);
              user.Dispose();
              // The flag latches only after the tutorial is finished. Example: the first opening
              // after FinishAllTutorial completes shows AllTutorialQuestsCompleted and sets the
              // flag to true, so the next opening falls to SetWizardInitialStep with the form's
              // root state; before that the flag is written false each time.
              if (allTutorialQuestsCompleted && !this.OpenedUI[FirstVisitedElements.QuestsForm])
                this.ActiveWizard.SetWizardStep(WizardStep.AllTutorialQuestsCompleted);
              else
                this.ActiveWizard.SetWizardInitialStep(state.GetRootContextState());
              this.OpenedUI[FirstVisitedElements.QuestsForm] = allTutorialQuestsCompleted;
              break;
            }
            break;
          }
        case FormType.GlobalMissionForm:
          if (!state.IsOpened)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            // Gated only on the completed-wizard record for its kind, and AddCompletedWizardCmd
            // runs right after the first step is set; the PvP and VIP branches follow the same
            // pattern.
            if (user.Quests.IsWizardCompleted(WizardKindId.GlobalMission))
              break;
            this.SetWizard(user, WizardType.GlobalMission);
          }
          this.ActiveWizard.SetWizardStep(WizardStep.GlobalMissionInfo);
          new AddCompletedWizardCmd(new WizardKindId[1]
          {
            WizardKindId.GlobalMission
          }).Execute();
          break;
        case FormType.PvpQuestForm:
          if (!state.IsOpened)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            if (user.Quests.IsWizardCompleted(WizardKindId.PvP))
              break;
            this.SetWizard(user, WizardType.PVP);
          }
          this.ActiveWizard.SetWizardStep(WizardStep.PVPIntro);
          new AddCompletedWizardCmd(new WizardKindId[1]).Execute();
          break;
        case FormType.VipStatusForm:
          if (!state.IsOpened)
            break;
          using (UserReadContext user = AppModel.ReadUser())
          {
            if (user.Quests.IsWizardCompleted(WizardKindId.Vip))
              break;
            this.SetWizard(user, WizardType.VIP);
          }
          // VipIntro is the first step handed to VIPWizardContext, which builds its popup
          // parameters and refreshes the popup.
          this.ActiveWizard.SetWizardStep(WizardStep.VipIntro);
          new AddCompletedWizardCmd(new WizardKindId[1]
          {
            WizardKindId.Vip
          }).Execute();
          break;
      }
    }

    /// <summary>
    /// Runs on each SectorActive change and acts only when the value is false, no raid-location
    /// wizard is active and no global map visit is recorded; a completed fluent quest 110 also
    /// stops it.
    /// </summary>
    private void CheckGlobalMapState()
    {
      if (AppViewModel.MainScene.Context.SectorActive.Value || this.ActiveWizardType == WizardType.RaidLocation || this.OpenedUI[FirstVisitedElements.GlobalMap])
        return;
      using (UserReadContext user = AppModel.ReadUser())
      {
        if (user.Quests.CompletedFluentQuests.Contains<int>(110))
          return;
        this.SetWizard(user, WizardType.RaidLocation);
        this.ActiveWizard.SetWizardStep(WizardStep.GlobalMapAssistantOnly);
        this.OpenedUI[FirstVisitedElements.GlobalMap] = true;
      }
    }

    /// <summary>
    /// Maps a quest prototype id to a wizard type, with several ids sharing one type; any unlisted
    /// id gives None, which CheckOpenedForm treats as no change.
    /// </summary>
    private WizardType GetWizardTypeByQuest(int prototypeId)
    {
      switch (prototypeId)
      {
        case 70631:
        case 70760:
        case 200103:
        case 200105:
        case 200106:
        case 200108:
        case 200115:
        case 200116:
        case 200117:
        case 200125:
        case 200126:
        case 200162:
        case 200163:
          return WizardType.SimpleBuilding;
        case 200107:
        case 200118:
          return WizardType.Scientific;
        case 200109:
        case 200119:
          return WizardType.Troops;
        case 200110:
        case 200120:
        case 200129:
        case 200139:
        case 200150:
          return WizardType.RaidLocation;
        case 200111:
          return WizardType.Mail;
        case 200121:
          return WizardType.BlackMarket;
        case 200122:
          return WizardType.JoinAlliance;
        case 200123:
          return WizardType.PersonalSettings;
        case 200127:
          return WizardType.Help;
        case 200151:
          return WizardType.ScientificReport;
        case 200171:
        case 200172:
          return WizardType.Bunker;
        case 200178:
          return WizardType.ResourceClicker;
        case 200179:
          return WizardType.SendResourcesUnit;
        case 200180:
          return WizardType.Ratings;
        case 200181:
          return WizardType.BuyDrawing;
        default:
          return WizardType.None;
      }
    }

    private void RaiseOnRefresh()
    {
      Action onRefresh = this.OnRefresh;
      if (onRefresh == null)
        return;
      onRefresh();
    }

    /// <summary>
    /// Skipping uses the same teardown as finishing: the popup closes, the context is disabled and
    /// its OnFinished handler is removed.
    /// </summary>
    public void SkipWizard() => this.DisableCurrentWizard();
  }
}
