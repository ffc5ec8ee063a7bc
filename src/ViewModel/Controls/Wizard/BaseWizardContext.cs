/*
 * Shared base for quest tutorial wizards. It holds the popup parameters, the quest state
 * reference, the current and previous step and the form tracking fields that derived wizards read
 * and write, and it declares empty virtual hooks for them to override. While enabled, it listens
 * to three view-model events and turns them into the RefreshBy* hooks. A derived wizard ends
 * itself by invoking OnFinished.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base;
using Assets.ViewModel;

namespace Assets.ViewModel.Controls.Wizard
{
    public class BaseWizardContext : RefreshableContext
    {
        public PopupParams Parameters;
        public UserRef<QuestState> State;

        /// <summary>
        /// The quest state under the name the later wizards use.
        /// </summary>
        public UserRef<QuestState> RefState
        {
            get { return State; }
            set { State = value; }
        }

        public Int32 ScrollIndex = 0;
        public Int32 TypeId;
        public Int32 SlotId;
        public Int32 ItemIndex;
        /// <summary>
        /// Derived wizards compare each opened form against this value to decide whether the wizard
        /// goes on.
        /// </summary>
        public FormType? ExpectedForm;
        public FormType LastOpenedForm;
        public FormType LastClosedForm;

        public WizardStep Step;
        public WizardStep PrevStep;
        
        public virtual void SetQuestState(UserRef<QuestState> state)
        {
        }

        public virtual void SetQuestState(UserReadContext user, UserRef<QuestState> state) { }

        public virtual void ResetWizard()
        {
        }

        public virtual void RefreshWizard()
        {
        }

        public virtual void SetWizardStep(WizardStep step)
        {
        }


        public virtual void SetWizardInitialStep()
        {
        }

        public virtual void SetWizardInitialStep(Object state)
        {
        }

        /// <summary>
        /// Opens and disposes its own read context for callers that hold none. The overload below
        /// reuses the caller's context and reads the State field instead.
        /// </summary>
        protected QuestState GetQuestState(UserRef<QuestState> stateRef)
        {
            using (var user = AppModel.ReadUser())
            {
                return stateRef.Get(user);
            }
        }

        protected QuestState GetQuestState(UserReadContext user)
        {
            return State.Get(user);
        }

        protected virtual void RefreshByFormsState(IFormState state)
        {
        }

        protected virtual void RefreshByGlobalMapState(Boolean mode)
        {
        }

        protected virtual void RefreshBySectorState(Boolean mode)
        {
        }

        protected override void OnEnabled()
        {
            // Every handler added here is removed in OnDisabled, so a disabled wizard stops
            // reacting to scene and form changes.
            AppViewModel.MainScene.Context.SectorActive.OnChange += OnSectorActivChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged += RefreshByFormsState;
        }

        protected override void OnDisabled()
        {
            AppViewModel.MainScene.Context.SectorActive.OnChange -= OnSectorActivChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged -= RefreshByFormsState;
        }

        private void OnSectorActivChanged()
        {
            // The flag is inverted: the hook receives true when the sector is not active.
            RefreshByGlobalMapState(!AppViewModel.MainScene.Context.SectorActive.Value);
        }

        private void OnFormChainChanged()
        {
            // Also inverted: the hook receives true when no form chain is open.
            RefreshBySectorState(!AppViewModel.Forms.FormsChainOpened.Value);
        }

        public Action OnFinished = null;

        /// <summary>
        /// Calls OnFinished only when a handler is attached; with none, finishing has no effect.
        /// </summary>
        protected void RaiseOnFinished()
        {
            if (OnFinished != null)
            {
                OnFinished.Invoke();
            }
        }
    }
}
