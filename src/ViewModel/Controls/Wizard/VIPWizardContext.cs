/*
 * Drives the VIP-status tutorial: the current Step selects a step method that builds fresh
 * PopupParams with localized text. The intro step then refreshes the wizard popup, and every other
 * step hands its step to the shared WizardUImanager. The wizard ends when sector or global-map
 * mode turns on, when a form other than ExpectedForm opens, or when VipStatusForm closes; each of
 * these calls DisableWizard, which resets the steps and raises OnFinished. WizardManager
 * subscribes DisableCurrentWizard to that event and starts this context at VipIntro when
 * VipStatusForm first opens.
 */
using Assets.ViewModel.Base;
namespace Assets.ViewModel.Controls.Wizard
{
  using Assets.Model.Common.Localization;
  using Assets.Model.Gameplay;
  using Assets.ViewModel.Common.Navigation;
  using Assets.ViewModel.Popups;
  using System;

  public class VIPWizardContext : BaseWizardContext
  {
    /// <summary>
    /// Starts with no step; ExpectedForm begins as GlobalMissionForm here, while ResetWizard sets
    /// it to None.
    /// </summary>
    public VIPWizardContext()
    {
      this.ExpectedForm = new FormType?(FormType.GlobalMissionForm);
      this.Step = WizardStep.None;
      this.PrevStep = WizardStep.None;
    }

    /// <summary>
    /// Each refresh reapplies the current step's parameters; Step None matches no case and does
    /// nothing.
    /// </summary>
    protected override void Refresh(UserReadContext user) => this.ScheduleStep();

    /// <summary>
    /// Turning the mode on ends the wizard; turning it off is ignored, and the global map handler
    /// below follows the same rule.
    /// </summary>
    protected override void RefreshBySectorState(bool mode)
    {
      if (!mode)
        return;
      this.DisableWizard();
    }

    protected override void RefreshByGlobalMapState(bool mode)
    {
      if (!mode)
        return;
      this.DisableWizard();
    }

    /// <summary>
    /// Shows the intro parameters without changing Step, so a later refresh reapplies whatever Step
    /// holds.
    /// </summary>
    public override void SetWizardInitialStep() => this.SetVipIntroStep();

    protected override void RefreshByFormsState(IFormState state)
    {
      if (state.IsOpened)
      {
        FormType type = state.Type;
        FormType? expectedForm = this.ExpectedForm;
        // True when ExpectedForm is null or differs from the opened form's type; the HasValue test
        // covers null, since GetValueOrDefault alone would compare against the enum's default
        // member.
        if (type != expectedForm.GetValueOrDefault() || !expectedForm.HasValue)
        {
          this.DisableWizard();
          return;
        }
      }
      // Only VipStatusForm events get past here: its opening is recorded, and its closing ends the
      // wizard before being recorded.
      if (state.Type != FormType.VipStatusForm)
        return;
      if (state.IsOpened)
        this.LastOpenedForm = FormType.VipStatusForm;
      else
      {
        this.DisableWizard();
        this.LastClosedForm = FormType.VipStatusForm;
      }
    }

    public override void RefreshWizard() => this.MarkAsDirty();

    public sealed override void ResetWizard()
    {
      // ExpectedForm becomes None rather than null, so after a reset any opened form whose type is
      // not None ends the wizard.
      this.ExpectedForm = new FormType?(FormType.None);
      this.Step = WizardStep.None;
      this.PrevStep = WizardStep.None;
    }

    private void DisableWizard()
    {
      this.ResetWizard();
      // The handler is copied to a local once, so the null check and the call use the same
      // delegate.
      Action onFinished = this.OnFinished;
      if (onFinished == null)
        return;
      onFinished();
    }

    /// <summary>
    /// Step is stored before scheduling, so a later Refresh repeats the same step.
    /// </summary>
    public override void SetWizardStep(WizardStep step)
    {
      this.Step = step;
      this.ScheduleStep();
    }

    private void ScheduleStep()
    {
      switch (this.Step)
      {
        case WizardStep.VipIntro:
          this.SetVipIntroStep();
          break;
        case WizardStep.VipLevel:
          this.SetVipLevelStep();
          break;
        case WizardStep.VipPoints:
          this.SetVipPointsStep();
          break;
        case WizardStep.VipActivationOrPurchase:
          this.SetVipActivationOrPurchaseStep();
          break;
        case WizardStep.VipBonuses:
          this.SetVipBonusesStep();
          break;
      }
    }

    /// <summary>
    /// Only the intro goes through RefreshPopup, which opens WizardPopup or raises OnRefresh; it is
    /// also the only step that keeps the assistant and full shade after Continue.
    /// </summary>
    private void SetVipIntroStep()
    {
      this.Parameters = new PopupParams()
      {
        ShowFullShade = true,
        ShowClickableBlocker = true,
        ShowAssistanAfterContinue = true,
        ShowFullShadeAfterContinue = true,
        ShowAssistant = true,
        ShowNextButton = true,
        NeedPlaySound = true,
        Text = Localizer.Instance.Localize("controls-wizardPopup-vipIntro")
      };
      AppViewModel.MainScene.Context.Wizard.RefreshPopup();
    }

    /// <summary>
    /// Level, points and activation steps share one layout: UI shading, two next buttons and a
    /// blocker that stays clickable after Continue. They differ only in text and in the step passed
    /// to UImanager.SetStep, which records it and raises OnStepActiveElementChanged.
    /// </summary>
    private void SetVipLevelStep()
    {
      this.Parameters = new PopupParams()
      {
        ShadeUi = true,
        ShowFullShade = true,
        ShowClickableBlocker = true,
        EnableClickableBlockerAfterContinue = true,
        ShowAssistant = true,
        ShowNextButton = true,
        ShowNextButton2 = true,
        NeedPlaySound = true,
        Text = Localizer.Instance.Localize("controls-wizardPopup-vipLevel")
      };
      AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.VipLevel);
    }

    private void SetVipPointsStep()
    {
      this.Parameters = new PopupParams()
      {
        ShadeUi = true,
        ShowFullShade = true,
        ShowClickableBlocker = true,
        EnableClickableBlockerAfterContinue = true,
        ShowAssistant = true,
        ShowNextButton = true,
        ShowNextButton2 = true,
        NeedPlaySound = true,
        Text = Localizer.Instance.Localize("controls-wizardPopup-vipPoints")
      };
      AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.VipPoints);
    }

    private void SetVipActivationOrPurchaseStep()
    {
      this.Parameters = new PopupParams()
      {
        ShadeUi = true,
        ShowFullShade = true,
        ShowClickableBlocker = true,
        EnableClickableBlockerAfterContinue = true,
        ShowAssistant = true,
        ShowNextButton = true,
        ShowNextButton2 = true,
        NeedPlaySound = true,
        Text = Localizer.Instance.Localize("controls-wizardPopup-vipActivationOrPurchase")
      };
      AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.VipActivationOrPurchase);
    }

    /// <summary>
    /// The bonuses step drops the clickable blocker and enables the selection area instead, with a
    /// top navigation arrow.
    /// </summary>
    private void SetVipBonusesStep()
    {
      this.Parameters = new PopupParams()
      {
        ShowFullShade = true,
        ShowAssistant = true,
        ShowNextButton = true,
        EnableSelectionArea = true,
        ShowNavigation = true,
        NavArrowType = new WizardPopupContext.ArrowType?(WizardPopupContext.ArrowType.Top),
        NeedPlaySound = true,
        Text = Localizer.Instance.Localize("controls-wizardPopup-vipBonuses")
      };
      AppViewModel.MainScene.Context.Wizard.UImanager.SetStep(WizardStep.VipBonuses);
    }
  }
}
