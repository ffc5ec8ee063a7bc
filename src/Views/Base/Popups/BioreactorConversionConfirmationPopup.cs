/*
 * Modal popup registered as PopupType.BioreactorConversionConfirmationPopup that reuses
 * MiniBankPurchaseConfirmationContext as its context instead of a dedicated type.
 */
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class BioreactorConversionConfirmationPopup : Popup<MiniBankPurchaseConfirmationContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.BioreactorConversionConfirmationPopup;
			}
		}
		
		public override bool IsModal
		{
			get
			{
				return true;
			}
		}
	}
}
