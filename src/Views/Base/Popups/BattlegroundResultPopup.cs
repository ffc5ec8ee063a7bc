/*
 * Ties PopupType.BattlegroundResultPopup to a popup bound to BattlegroundResultPopupContext, with
 * no behavior of its own.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class BattlegroundResultPopup : Popup<Assets.ViewModel.Base.Popups.BattlegroundResultPopupContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.BattlegroundResultPopup;
			}
		}
	}
}
