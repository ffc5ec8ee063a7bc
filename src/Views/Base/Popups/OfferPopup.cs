using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// The offer popup, bound to OfferPopupContext.
	/// </summary>
	public class OfferPopup : Popup<Assets.ViewModel.Base.Popups.OfferPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.OfferPopup;
			}
		}
	}
}
