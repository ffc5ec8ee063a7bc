/*
 * Base for wizard contexts. It holds step and form bookkeeping and empty virtual hooks for
 * subclasses to override. While enabled, it forwards three view-model events to the protected
 * refresh hooks: form state changes pass through unchanged, while sector-active and form-chain
 * changes are inverted first. Subclasses end a wizard through RaiseOnFinished.
 */
using System;

using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    public class BaseWizardContext : RefreshableContext
    {
        public WizardPopupParams Parameters;
        public UserRef<QuestState> RefState;
        public int ScrollIndex;
        public int TypeId;
        public int ItemIndex;

        /// <summary>
        /// This is nullable; null matches no form type.
        /// </summary>
        public FormType? ExpectedForm;
        public FormType LastOpenedForm;
        public FormType LastClosedForm;

        public WizardStep Step;
        public WizardStep LastSetStep;
        public WizardStep PrevStep;

        public event Action OnFinished;

        public virtual void SetQuestState(UserReadContext user, UserRef<QuestState> state) { }

        public virtual void ResetWizard() { }

        public virtual void RefreshWizard() { }

        public virtual void SetWizardStep(WizardStep step) { }

        public virtual void SetWizardInitialStep() { }

        public virtual void SetWizardInitialStep(object state) { }


        /// <summary>
        /// This overload opens and disposes its own user read context. The overload below reuses
        /// the caller's context and always reads RefState.
        /// </summary>
        protected QuestState GetQuestState(UserRef<QuestState> stateRef)
        {
            QuestState result;
            using (var user = AppModel.ReadUser())
            {
                result = stateRef.Get(user);
            }

            return result;
        }

        protected QuestState GetQuestState(UserReadContext user)
        {
            return RefState.Get(user);
        }

        protected virtual void RefreshByFormsState(IFormState state)
        {
        }

        protected virtual void RefreshByGlobalMapState(bool mode)
        {
        }

        protected virtual void RefreshBySectorState(bool mode)
        {
        }

        protected override void OnEnabled()
        {
            AppViewModel.MainScene.Context.SectorActive.OnChange += OnSectorActiveChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged += RefreshByFormsState;
        }

        protected override void OnDisabled()
        {
            // On disable, the scene context may already be gone, so the sector handler is removed
            // only when the context exists. OnEnabled assumes the context is there.
            if (AppViewModel.MainScene.Context != null)
            {
                AppViewModel.MainScene.Context.SectorActive.OnChange -= OnSectorActiveChanged;
            }
            
            AppViewModel.Forms.FormsChainOpened.OnChange -= OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged -= RefreshByFormsState;
        }

        private void OnSectorActiveChanged()
        {
            // The hook receives true when no sector is active.
            RefreshByGlobalMapState(!AppViewModel.MainScene.Context.SectorActive.Value);
        }

        private void OnFormChainChanged()
        {
            // The hook receives true when no form chain is open.
            RefreshBySectorState(!AppViewModel.Forms.FormsChainOpened.Value);
        }

        protected void RaiseOnFinished()
        {
            // Nothing happens when there are no subscribers.
            if (OnFinished != null)
            {
                OnFinished.Invoke();
            }
        }
    }
}
