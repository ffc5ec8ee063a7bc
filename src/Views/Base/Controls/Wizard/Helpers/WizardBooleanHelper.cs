/*
 * Cancels the wizard or makes an explicit call when the active step is in RunOnSteps, acting only
 * while the bound boolean is false. The check runs on every ActiveWizardStepsChanged event,
 * subscribed in Bind and removed in Unbind. With HandlePropertyChanges it also runs after each new
 * bound value.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using BooleanBinding = Assets.Views.Common.Binding.UI.NguiBooleanBinding;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardBooleanHelper : BooleanBinding
    {
        #region Fields

        public Actions Action;
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> RunOnSteps;
        public bool HandlePropertyChanges;
        /// <summary>
        /// Last bound value; true suppresses both actions.
        /// </summary>
        private bool _value;

        #endregion

        #region Methods

        protected override void Bind()
        {
            base.Bind();
            SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += HandleWizardStep;
        }

        protected override void Unbind()
        {
            base.Unbind();
            // The manager can already be gone during teardown, so the unsubscribe is guarded.
            if (SingletonBehavior<WizardManager>.Instance != null)
            {
                SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= HandleWizardStep;
            }
        }

        private void HandleWizardStep()
        {
            if (!RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId) || _value) return;

            switch (Action)
            {
                case Actions.Cancel:
                    SingletonBehavior<WizardManager>.Instance.CancelWizard();
                    break;
                case Actions.ExplicitCall:
                    SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
                    break;
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            _value = newValue;
            // Without HandlePropertyChanges a new value is only stored and takes effect on the
            // next step change.
            if (HandlePropertyChanges) HandleWizardStep();
        }

        #endregion

        #region Nested types

        public enum Actions { Cancel, ExplicitCall}

        #endregion
    }
}
