/*
 * Keeps the set of wizard steps announced through SetStep and raises OnStepActiveElementChanged on
 * each announcement. GetLastStep asks whether a step is still in the set, RemoveLastStep takes it
 * out, and duplicates are stored once.
 */
namespace Assets.ViewModel.Controls.Wizard
{
  using System;
  using System.Collections.Generic;

  public class WizardUImanager
  {
    private readonly HashSet<WizardStep> _uniqueSteps = new HashSet<WizardStep>();

    public event Action OnStepActiveElementChanged;

    public int? TargetSlot { get; set; }

    public bool GetLastStep(WizardStep step)
    {
      if (this._uniqueSteps.Count != 0)
        return this._uniqueSteps.Contains(step);
      return false;
    }

    public void RemoveLastStep(WizardStep step) => this._uniqueSteps.Remove(step);

    public void SetStep(WizardStep step)
    {
      this._uniqueSteps.Add(step);
      this.RequestLastStepElement();
    }

    public void RequestLastStepElement()
    {
      Action stepActiveElementChanged = this.OnStepActiveElementChanged;
      if (stepActiveElementChanged == null)
        return;
      stepActiveElementChanged();
    }
  }
}
