/*
 * Ties PopupType.AccountSelectionPopup to a popup bound to AccountSelectionContext, with no
 * behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AccountSelectionPopup : Popup<Assets.ViewModel.Base.Popups.AccountSelectionContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AccountSelectionPopup;
			}
		}
	}
}
