/*
 * Shows a caller-supplied message from the popup state, and ClosePopup closes it with
 * Close(false).
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
	public class AllianceRequestSentPopupContext : PopupContext<AllianceRequestSentPopupContext.State>
	{
		public class State
		{			
			public string Message;
		}

		public readonly StringProperty Message = new StringProperty();

		protected override void Set()
		{			
			Message.Set(CurrentState.Message);
		}

		public void ClosePopup()
		{
			Close(false);
		}
	}
}
