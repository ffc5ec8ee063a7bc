/*
 * Wraps a ChangeNameContext in a popup that closes itself when the change-name action finishes or
 * when a form reports that it opened. The form-state handler is attached on enable and detached on
 * disable; a null form state is ignored.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;

namespace Assets.ViewModel.Base.Popups
{
    class ChangeNamePopupContext : PopupContextRefreshable
    {
        public readonly ChangeNameContext ChangeName = new ChangeNameContext();

		protected override void Initialize(Assets.Model.Gameplay.UserReadContext user)
		{
			ChangeName.Set(false);
		}

        protected override void OnEnabled()
        {
            AppViewModel.Forms.OnFormStateChanged += CheckForm;
            if (ChangeName != null)
                ChangeName.OnActionFinished += OnClose;
        }

        protected override void OnDisabled()
        {
            AppViewModel.Forms.OnFormStateChanged -= CheckForm;
        }

        private void CheckForm(IFormState formState)
        {
            if (formState == null)
                return;

            if (formState.IsOpened)
                OnClose();
        }

        public void OnClose()
        {
			Close(false);
        }
    }
}
