/*
 * Binds one ticket category to a list row. Clicking the row opens the ticket manager form for that
 * category with the tickets list hidden, whereas CreateTicket in SupportFormContext opens that
 * form with the list shown.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using KayakoRestApi.Core.Tickets.Extension;

namespace Assets.ViewModel.Base.Forms.Faq {
	public class SupportTicketTypeListItem : SimpleContext, ISettableContext<TicketCategory>
	{

		public readonly StringProperty Title = new StringProperty();

		private TicketCategory _ticketCategory;

		public void Set(TicketCategory ticketCategory) {
			Title.Set(ticketCategory.Title);
			_ticketCategory = ticketCategory;
		}

		public void OnClick() {
			AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State {
				TicketCategory = _ticketCategory,
				ShowTicketsList = false
			});
		}
	}
}
