/*
 * Ties PopupType.DevelopmentPopup to a popup bound to DevelopmentPopupContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class DevelopmentPopup : Popup<DevelopmentPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.DevelopmentPopup;
			}
		}
	}
}
