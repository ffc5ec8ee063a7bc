using System;
using System.Collections.Generic;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Common.Navigation;
using Wizard = Assets.Views.Base.Controls.Wizard.Wizard;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Runs the tutorials (Wizard children of this object): explicit calls from the step clients
    /// and opened forms are events that start a tutorial, move its step on, finish or cancel it.
    /// </summary>
    public class WizardManager : SingletonBehavior<WizardManager>
    {
        private List<Wizard> _wizards;
        private Wizard _activeWizard;

        public readonly StepPopup Popup = new StepPopup();

        /// <summary>
        /// Raised once the manager of a scene is ready, for clients enabled before it.
        /// </summary>
        public static event Action Created;

        public event Action ActiveWizardStepsChanged;

        public bool HasActiveWizard
        {
            get { return _activeWizard != null && _activeWizard.Running; }
        }

        public int ActiveWizardId
        {
            get { return HasActiveWizard ? _activeWizard.Id : -1; }
        }

        /// <summary>
        /// The unique id (wizard id * 1000 + step id) of the active step, -1 when none.
        /// </summary>
        public int ActiveWizardStepId
        {
            get { return HasActiveWizard ? _activeWizard.GetActiveStepUniqueId() : -1; }
        }

        /// <summary>
        /// The tutorials not started yet, in id order, read from the children on first use.
        /// </summary>
        private List<Wizard> Wizards
        {
            get
            {
                if (_wizards != null)
                    return _wizards;
                _wizards = new List<Wizard>(GetComponentsInChildren<Wizard>(true));
                _wizards.Sort(Wizard.SortMethod);
                return _wizards;
            }
        }

        protected override void OnStarting()
        {
            AppViewModel.Forms.OnFormStateChanged += HandleFormState;

            if (Created != null)
                Created();
        }

        protected override void OnDestroying()
        {
            AppViewModel.Forms.OnFormStateChanged -= HandleFormState;
        }

        public void MakeExplicitCall(int stepUniqueId)
        {
            Handle(new Event(WizardCondition.ConditionType.ExplicitCall, stepUniqueId));
        }

        public void MakeForceStepCall(int stepId, bool convertToSimpleId)
        {
            if (!HasActiveWizard)
                return;

            _activeWizard.ForceStepSet(stepId, convertToSimpleId);
            StepChanged();
        }

        public void CancelWizard()
        {
            if (_activeWizard == null || !_activeWizard.ForceCancel())
                return;

            Stopped();
        }

        public void ShowWizardPopup()
        {
            var step = HasActiveWizard ? _activeWizard.CurrentActiveStep : null;
            if (step != null && step.State != null && !string.IsNullOrEmpty(step.State.Text))
                Popup.Open(step.State);
        }

        public string GetSoudTrack()
        {
            var step = HasActiveWizard ? _activeWizard.CurrentActiveStep : null;
            return step == null || step.State == null ? null : step.State.SoundTrack;
        }

        private void HandleFormState(IFormState state)
        {
            if (state.IsOpened)
                Handle(new Event(WizardCondition.ConditionType.FormOpened, (int)state.Type));
        }

        private void Handle(Event wizardEvent)
        {
            if (HasActiveWizard)
            {
                // The tutorial's own finish condition ends it whatever step is active.
                if (_activeWizard.TryFinish(wizardEvent) || _activeWizard.TryCancel(wizardEvent)
                    || _activeWizard.IsFinishedByCondition(wizardEvent) && _activeWizard.ForceCancel())
                    Stopped();
                else if (_activeWizard.CheckSteps(wizardEvent))
                    StepChanged();
                return;
            }

            var started = Wizards.Find(w => w.TryStart(wizardEvent, true));
            if (started == null)
                return;

            _activeWizard = started;
            if (started.RemoveAfterStart)
                Wizards.Remove(started);
            StepChanged();
        }

        private void Stopped()
        {
            _activeWizard.ResetWizardInternalStates();
            _activeWizard = null;
            StepChanged();
        }

        private void StepChanged()
        {
            Popup.CloseSync();
            ShowWizardPopup();

            if (ActiveWizardStepsChanged != null)
                ActiveWizardStepsChanged();
        }

        /// <summary>
        /// Something that happened: its kind and value, matched against a tutorial's conditions.
        /// </summary>
        public class Event
        {
            public readonly WizardCondition.ConditionType Type;
            public readonly int Value;

            public Event(WizardCondition.ConditionType type, int value)
            {
                Type = type;
                Value = value;
            }

            public bool AppliesTo(WizardCondition.Root condition)
            {
                return condition != null && condition.Any != null
                       && condition.Any.Exists(c => c.Type == Type && c.Value == Value);
            }
        }

        /// <summary>
        /// Shows a step's text in the simple tutorial popup; closes only what it opened.
        /// </summary>
        public class StepPopup
        {
            private bool _opened;

            public void Open(WizardStepUIState state)
            {
                _opened = true;
                var text = state.ShowExtraText && !string.IsNullOrEmpty(state.ExtraText)
                    ? string.Format("{0} \n\n {1}", state.Text, state.ExtraText)
                    : state.Text;
                AppViewModel.Popups.Open(PopupType.FormWizardHelperSimplePopup, text);
            }

            public void Close()
            {
                if (!_opened)
                    return;
                _opened = false;
                AppViewModel.Popups.Close(PopupType.FormWizardHelperSimplePopup);
            }

            public void CloseSync()
            {
                if (!_opened)
                    return;
                _opened = false;
                AppViewModel.Popups.CloseSync(PopupType.FormWizardHelperSimplePopup);
            }
        }
    }
}
