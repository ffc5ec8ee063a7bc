using System;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// One step of a tutorial: the popup it shows, the event that moves it on to NextStepId, and
    /// the events that finish or cancel the whole tutorial while it is active.
    /// </summary>
    [Serializable]
    public class WizardStep
    {
        public int Id;
        public WizardStepUIState State;
        public WizardCondition.Root NextCondition;
        public int NextStepId;
        public WizardCondition.Root FinishCondition;
        public WizardCondition.Root CancelCondition;

        public bool Active { get; private set; }

        internal void Activate()
        {
            Active = true;
        }

        internal void Deactivate()
        {
            Active = false;
        }

        internal bool TryFinish(WizardManager.Event wizardEvent)
        {
            return Active && wizardEvent.AppliesTo(FinishCondition);
        }

        internal bool TryCancel(WizardManager.Event wizardEvent)
        {
            return Active && wizardEvent.AppliesTo(CancelCondition);
        }

        internal bool TryJumpToNextStep(WizardManager.Event wizardEvent, out int nextStepId)
        {
            nextStepId = NextStepId;
            return Active && wizardEvent.AppliesTo(NextCondition);
        }

        internal void ResetInternalStates()
        {
            Active = false;
        }
    }
}
