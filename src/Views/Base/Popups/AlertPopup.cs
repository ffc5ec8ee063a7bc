/*
 * Modal alert popup bound to AlertPopupContext. Any attempt to cancel it is forwarded to the
 * context's CancelAlert.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AlertPopup : Popup<Assets.ViewModel.Popups.AlertPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AlertPopup;
			}
		}
		
		public override bool IsModal
		{
			get
			{
				return true;
			}
		}
		
		protected override void OnTryCancel()
		{
			Context.CancelAlert();
		}
	}
}
