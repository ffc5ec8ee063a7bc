/*
 * Keeps the set of wizard steps that are currently marked, stored as their integer values. It
 * notifies subscribers through OnStepActiveElementChanged whenever a step is set or a refresh is
 * requested. Marking the same step twice keeps one entry but raises the event each time.
 */
using System;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class WizardUImanager
    {
        public event Action OnStepActiveElementChanged;
        
        private readonly HashSet<int> _uniqueSteps = new HashSet<int>();
        
        public int? TargetSlot { get; set; }

        public bool GetLastStep(WizardStep step)
        {
            // True only for a step added with SetStep and not removed since.
            return _uniqueSteps.Count > 0 && _uniqueSteps.Contains((int)step);
        }

        public void RemoveLastStep(WizardStep step)
        {
            _uniqueSteps.Remove((int) step);
        }

        public void SetStep(WizardStep step)
        {
            _uniqueSteps.Add((int) step);
            // Raised even when the step was already in the set.
            RequestLastStepElement();
        }

        public void RequestLastStepElement()
        {
            if (OnStepActiveElementChanged != null)
            {
                OnStepActiveElementChanged();
            }
        }
    }
}
