/*
 * Completes a wizard step through the action panel. When the panel opens while the wizard's active
 * step equals TargetStep, it waits two frames and then asks the wizard manager for an explicit
 * call on the active step. Running the step closes the panel. _coroutine keeps more than one
 * delayed call from being queued at once.
 */
using System;
using System.Collections;
using Assets.ViewModel.Stormfall.Controls.MainScene;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Controls.Wizard.Clients;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Stormfall.Controls.Wizard.Helpers
{
    public class ActionPanelWizardHelper : WizardStepClient
    {
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int TargetStep;
        public StormfallActionPanel Panel;
        private Coroutine _coroutine;

        protected override void OnEnabled()
        {
            if (Panel == null)
            {
                // Enabling without a panel is treated as a setup error rather than silently
                // skipped.
                throw new NullReferenceException("ActionPanelWizardHelper. Required StormfallActionPanel missing");
            }
            Panel.OnStateChanged += CheckWizard;
        }

        protected override void OnDisabled()
        {
            // Clearing the handle lets a later open of the panel start a new delayed call.
            _coroutine = null;
            if (Panel == null)
            {
                return;
            }
            Panel.OnStateChanged -= CheckWizard;
        }

        protected override void RunImplementation(Action callback)
        {
            if (Panel == null)
            {
                return;
            }
            Panel.IsOpened = false;
        }

        private void CheckWizard(bool opened)
        {
            if (!opened
                || SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId != TargetStep
                || _coroutine != null)
            {
                return;
            }
            _coroutine = StartCoroutine(CallWithDelay());
        }

        private IEnumerator CallWithDelay()
        {
            // Each null yield waits one frame, so the call happens two frames after the panel
            // opened.
            for (var i = 0; i < 2; i++)
            {
                yield return null;
            }
            // Reads the active step again here, so if the step changed during the two frames the
            // call goes to the new step.
            SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
            _coroutine = null;
        }
    }
}
