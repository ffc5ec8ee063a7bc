using Assets.Views.Base.Common;

namespace Assets.Views.Popups
{
	/// <summary>
	/// The purchase confirmation popup, bound to PurchaseConfirmationContext.
	/// </summary>
	public class PurchaseConfirmationPopup : Popup<Assets.ViewModel.Popups.PurchaseConfirmationContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.PurchaseConfirmationPopup;
			}
		}
	}
}
