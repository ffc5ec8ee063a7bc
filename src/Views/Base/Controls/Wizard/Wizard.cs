/*
 * A wizard is an ordered list of steps with start, finish and cancel conditions tested against
 * WizardManager events. TryStart and TryForceStart mark it running and activate a step. CheckSteps
 * moves to the step chosen by the current step's jump rule. TryFinish, TryCancel and ForceCancel
 * end it through Stop, which deactivates the current step and clears Running. Each step is
 * identified outside the class by a unique id combining the wizard Id and the step Id.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
    public class Wizard : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Unique step id is Id * 1000 + step Id, so wizard 3 step 7 is 3007.
        /// </summary>
        public const int UniqueIdShift = 1000;

        public int Id;

        [SerializeField]
        public bool AffectedByUserSkip;

        [SerializeField]
        protected WizardCondition.Root StartCondition;

        [SerializeField]
        protected WizardCondition.Root FinishCondition;

        [SerializeField] 
        protected WizardCondition.Root CancelCondition;

        [SerializeField]
        protected List<WizardStep> Steps;

        [SerializeField]
        public int ConstrainedByLevel;

        [SerializeField]
        public bool RemoveAfterStart = true;

        #endregion

        #region Properties

        public bool Running { get; private set; }

        public WizardStep CurrentActiveStep { get; private set; }

        /// <summary>
        /// Requires an active step; reading it with none throws.
        /// </summary>
        public bool IsResumePoint
        {
            get
            {
                return CurrentActiveStep.State.ResumePoint;
            }
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Orders wizards by ascending Id, in the shape List.Sort expects.
        /// </summary>
        public static int SortMethod(Wizard w1, Wizard w2)
        {
            return w1.Id.CompareTo(w2.Id);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// With activate false the wizard is running but has no active step until Activate is
        /// called.
        /// </summary>
        internal bool TryStart(WizardManager.Event wizardEvent, bool activate = false)
        {
            if (Running) return false;
            if (!wizardEvent.AppliesTo(StartCondition)) return false;
            if (Steps == null || Steps.Count == 0) return false;
            if (activate) Activate();
            Running = true;

            return true;
        }

        internal void Activate()
        {
            var firstStep = Steps[0];
            firstStep.Activate();
            CurrentActiveStep = firstStep;
        }

        internal void ForceStepSet(int stepId, bool convertToSimpleId)
        {
            // Converts a unique id back, 3007 in wizard 3 giving 7, and uses it as a position in
            // Steps rather than matching step Id. A current step must exist.
            if (convertToSimpleId) stepId = stepId - UniqueIdShift * Id;
            CurrentActiveStep.Deactivate();
            var nextStep = Steps[stepId];
            nextStep.Activate();
            CurrentActiveStep = nextStep;
        }

        /// <summary>
        /// Uses steId as a position in Steps and neither checks Running nor deactivates a previous
        /// step.
        /// </summary>
        internal void TryForceStart(WizardManager.Event wizardEvent, int steId, bool checkIfStartPossible)
        {
            if (checkIfStartPossible && !wizardEvent.AppliesTo(StartCondition)) return;

            Running = true;

            var firstStep = Steps[steId];
            firstStep.Activate();
            CurrentActiveStep = firstStep;
        }

        internal bool IsFinishedByCondition(WizardManager.Event wizardEvent)
        {
            return wizardEvent.AppliesTo(FinishCondition);
        }

        internal int GetActiveStepUniqueId()
        {
            // -1 means no active step.
            if (CurrentActiveStep == null) return -1;
            return Id * UniqueIdShift + CurrentActiveStep.Id;
        }

        internal bool TryFinish(WizardManager.Event wizardEvent)
        {
            if (!Running) return false;
            if (CurrentActiveStep == null) return false;
            // The finish decision belongs to the current step; FinishCondition is only read by
            // IsFinishedByCondition.
            if (!CurrentActiveStep.TryFinish(wizardEvent)) return false;

            Stop();
            
            return true;
        }

        internal bool TryCancel(WizardManager.Event wizardEvent)
        {
            if (!Running) return false;

            // Without an active step the wizard's own CancelCondition decides; otherwise the
            // current step does.
            if (CurrentActiveStep == null)
            {
                if (!wizardEvent.AppliesTo(CancelCondition)) return false;
            }
            else if (!CurrentActiveStep.TryCancel(wizardEvent)) return false;

            Stop();

            return true;
        }

        /// <summary>
        /// Ends a running wizard without checking any condition.
        /// </summary>
        internal bool ForceCancel()
        {
            if (!Running) return false;
            Stop();
            return true;
        }

        public void ResetWizardInternalStates()
        {
            for (var i = 0; i < Steps.Count; i++)
            {
                Steps[i].ResetInternalStates();
            }
        }

        internal bool CheckSteps(WizardManager.Event wizardEvent)
        {
            // Returns false with no steps, no active step, no applicable jump, or a jump to the
            // same step.
            if (Steps == null || Steps.Count == 0 || CurrentActiveStep == null) return false;
            int nextStepId;
            if (!CurrentActiveStep.TryJumpToNextStep(wizardEvent, out nextStepId)) return false;
            if (nextStepId == CurrentActiveStep.Id) return false;

            // Matched by step Id here, unlike the positional lookups above; a missing id leaves
            // CurrentActiveStep null.
            CurrentActiveStep = Steps.Find(ws => ws.Id == nextStepId);

            if (CurrentActiveStep == null)
            {                
                Debug.LogError(string.Format("Couldn't find step ID = {0} for Wizard = {1}", nextStepId, Id));
                return false;
            }

            CurrentActiveStep.Activate();

            return true;
        }

        #endregion

        private void Stop()
        {
            // Shared ending for finish and both cancel paths.
            if (CurrentActiveStep != null) CurrentActiveStep.Deactivate();           
            CurrentActiveStep = null;
            Running = false;
        }
    }
}
