/*
 * Binds one Ticket to a row of the ticket list, showing its subject, the text and date of its last
 * post, and a state index the view can switch on. Clicking the row opens the conversation for that
 * ticket.
 */
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq {
	public class SupportTicketListItem : SimpleContext, ISettableContext<Ticket> {

		public enum State
		{
			New,
			Closed,
			Regular
		}

		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Date = new StringProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly IntProperty StateIndex = new IntProperty();

		private Ticket _ticket;

		public void Set(Ticket ticket) {
			_ticket = ticket;
						
			// Date and Time are set only for open tickets. An open ticket is marked New while
			// unread and Regular once read.
			if (ticket.IsClosed) {
				StateIndex.Set((int) State.Closed);
			} else {
				Date.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalDateString(_ticket.LastPost.DateTime));
				Time.Set(_ticket.LastPost == null ? string.Empty : Localizer.GetLocalTimeString(_ticket.LastPost.DateTime));
				StateIndex.Set((int) (ticket.IsRead ? State.Regular : State.New));
			}
			Title.Set(_ticket.Subject);
			Message.Set(_ticket.LastPost != null ? _ticket.LastPost.Contents : string.Empty);
		}

		public void OnClick() {
			// The ticket itself is passed as the dialog form's state.
			AppViewModel.Forms.Open(FormType.SupportDialogForm, _ticket);
		}
	}
}
