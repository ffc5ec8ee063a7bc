/*
 * Internal popup tying PopupType.ChangeNamePopup to ChangeNamePopupContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	internal class ChangeNamePopup : Popup<Assets.ViewModel.Base.Popups.ChangeNamePopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChangeNamePopup;
			}
		}
	}
}
