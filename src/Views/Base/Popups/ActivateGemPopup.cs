/*
 * Ties PopupType.ActivateGemPopup to a popup bound to ActivateGemPopupContext, adding nothing
 * else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ActivateGemPopup : Popup<Assets.ViewModel.Base.Popups.ActivateGemPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ActivateGemPopup;
			}
		}
	}
}
