/*
 * Modal popup for GooglePlayContext, typed PopupType.GooglePlayPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
	public class GooglePlayPopup : Base.Common.ModalPopup<GooglePlayContext>
	{
		public override PopupType Type
		{
			get { return PopupType.GooglePlayPopup; }
		}
	}
}
