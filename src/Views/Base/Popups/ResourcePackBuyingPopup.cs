using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// The resource pack buying popup, bound to ResourcePackBuyingPopupContext.
	/// </summary>
	public class ResourcePackBuyingPopup : Popup<Assets.ViewModel.Base.Popups.ResourcePackBuyingPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ResourcePackBuyingPopup;
			}
		}
	}
}
