/*
 * Ties PopupType.ChangeAllianceCityNamePopup to a popup bound to
 * ChangeAllianceCityNamePopupContext, with no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ChangeAllianceCityNamePopup : Popup<Assets.ViewModel.Base.Popups.ChangeAllianceCityNamePopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChangeAllianceCityNamePopup;
			}
		}
	}
}
