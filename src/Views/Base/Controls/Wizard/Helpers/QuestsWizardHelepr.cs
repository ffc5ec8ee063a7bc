/*
 * Forces the target wizard to a chosen step whenever the bound boolean changes. ApplyNewValue
 * restarts WaitForWizard, which gives the target wizard a few frames to become active and then
 * calls MakeCall. MakeCall picks the step from the bound value and the two properties resolved in
 * Bind from the paths added in RegisterPaths. Unbind stops the coroutine before clearing those
 * properties.
 */
using System.Collections;
using BooleanBinding = Assets.Views.Common.Binding.UI.NguiBooleanBinding;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls.Layouts.Virtual;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class QuestsWizardHelepr : BooleanBinding
    {
        #region Fields

        /// <summary>
        /// WaitForWizard checks the wizard on at most three occasions, yielding one frame after
        /// each of the first two failures, and gives up on the third failure.
        /// </summary>
        private const int WaitingLimit = 3;

        public BindingPath RecommendedQuestPath;
        public BindingPath TutorialState;
        public VirtualLayoutController VirtualController;

        [WizardEnumsHelpers.WizardIdAsInt] [Space(2)] [Header("Target wizard")]
        public int TargetWizard;

        [WizardEnumsHelpers.WizardStepIdAsInt] [Space(2)] [Header("Steps for force call")]
        public int TutorialCompleted;
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int Recommended;
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int Reward;

        private Coroutine _coroutine;
        private Property<bool> _propertyForRecommended;
        private Property<bool> _propertyForTutorial;

        #endregion


        #region Methods


        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref RecommendedQuestPath);
            RegisterPath(ref TutorialState);
        }

        protected override void Bind()
        {
            base.Bind();
            _propertyForRecommended = this.FindProperty<bool>(RecommendedQuestPath);
            _propertyForTutorial = this.FindProperty<bool>(TutorialState);
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            OnChange();
        }

        protected override void Unbind()
        {
            // Stops a pending wait so it cannot run MakeCall against properties cleared below.
            if (_coroutine != null) StopCoroutine(_coroutine);
            base.Unbind();
            _propertyForRecommended = null;
            _propertyForTutorial = null;
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_coroutine != null) StopCoroutine(_coroutine);
            // Unity cannot start a coroutine on an inactive object, so inactive objects skip the
            // call entirely.
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy) return;
            _coroutine = StartCoroutine(WaitForWizard(newValue));
        }

        private IEnumerator WaitForWizard(bool value)
        {
            var count = 0;
            while (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard || SingletonBehavior<WizardManager>.Instance.ActiveWizardId != TargetWizard)
            {
                // Trace: first failed check makes count 1 and waits a frame, the second makes it 2
                // and waits, the third makes it 3 and stops.
                if (++count >= WaitingLimit)
                {
                    yield break;
                }

                yield return null;
            }

            MakeCall(value);
        }

        private void MakeCall(bool value)
        {
            // Once the wizard is at the TutorialCompleted step, nothing is forced again.
            if (SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId == TutorialCompleted) return;
            // When the tutorial-state flag is true and the value is false, the wizard jumps to
            // TutorialCompleted.
            if ( _propertyForTutorial != null && _propertyForTutorial.Value && !value)
            {
                SingletonBehavior<WizardManager>.Instance.MakeForceStepCall(TutorialCompleted,true);
                return;               
            }

            // When both the value and the recommended flag are false, the popup is closed instead
            // of forcing a step.
            if (!value && _propertyForRecommended != null && !_propertyForRecommended.Value)
            { SingletonBehavior<WizardManager>.Instance.Popup.CloseSync(); return; }

            // For a true value, nothing happens while the virtual layout's first index is above 1.
            if (value && VirtualController.GetFirstIndex() > 1) return;

            // A false value goes to Recommended and a true value goes to Reward.
            SingletonBehavior<WizardManager>.Instance.MakeForceStepCall(!value ? Recommended : Reward, true);
        }

        #endregion
    }
}
