/*
 * Modal popup bound to AuthQuestionContext and registered as PopupType.AuthQuestionPopup, with no
 * other behavior.
 */
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class AuthQuestionPopup : Popup<Assets.ViewModel.Base.Popups.AuthQuestionContext>
	{
		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.AuthQuestionPopup;
			}
		}

		public override bool IsModal
		{
			get
			{
				return true;
			}
		}
	}
}
