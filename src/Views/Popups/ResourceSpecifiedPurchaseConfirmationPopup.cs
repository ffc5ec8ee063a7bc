using Assets.Views.Base.Common;

namespace Assets.Views.Popups
{
	/// <summary>
	/// The confirmation popup for a purchase of named resources, bound to ResourceSpecifiedPurchaseConfirmationContext.
	/// </summary>
	public class ResourceSpecifiedPurchaseConfirmationPopup : Popup<Assets.ViewModel.Popups.ResourceSpecifiedPurchaseConfirmationContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ResourceSpecifiedPurchaseConfirmationPopup;
			}
		}
	}
}
