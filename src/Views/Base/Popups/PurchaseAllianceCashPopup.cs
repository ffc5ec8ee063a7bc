using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// The alliance cash purchase popup, bound to PurchaseAllianceCashPopupContext.
	/// </summary>
	public class PurchaseAllianceCashPopup : Popup<Assets.ViewModel.Base.Popups.PurchaseAllianceCashPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.PurchaseAllianceCashPopup;
			}
		}
	}
}
