/*
 * Modal popup for AlertPopupContext, typed PopupType.AlertPopup; a cancel attempt is handed to
 * Context.CancelAlert.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AlertPopup : Base.Common.ModalPopup<AlertPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AlertPopup; }
        }

        protected override void OnTryCancel()
        {
            Context.CancelAlert();
        }
    }
}
