/*
 * Ties PopupType.ChangeRankPopup to a popup bound to ChangeRankContext, adding nothing else.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class ChangeRankPopup : Popup<Assets.ViewModel.Base.Popups.ChangeRankContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChangeRankPopup;
			}
		}
	}
}
