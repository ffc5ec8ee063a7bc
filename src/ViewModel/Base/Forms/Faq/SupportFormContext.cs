/*
 * Lists the user's support tickets with a type filter, a status filter and a subject search.
 * OnEnabled starts initialisation with OnInit as the callback, and OnInit builds the map from type
 * title to id and fills both drop-downs. Until the support service reports IsInited, refresh,
 * search and create requests return without doing anything. Ticket updates, user updates and
 * filter changes all rebuild the list through SetItems, which filters with IsNeedToDisplay and
 * then sorts the result.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Dependencies.Utility;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq {
	public class SupportFormContext : FormContext {

		public readonly BoolProperty HaveTickets = new BoolProperty();

		public readonly DropDownContext StatusFilters = new DropDownContext();
		public readonly DropDownContext TicketTypeFilters = new DropDownContext();
		public readonly StringProperty SearchText = new StringProperty();

        
        /// <summary>
        /// Values match the positions of the labels passed to StatusFilters in OnInit, so the
        /// drop-down index is cast straight to this enum.
        /// </summary>
        public enum Status
		{
            All = 0,
            Open = 1,
            NotReaded = 2,
            Closed = 3
        }

		public readonly ContextList<SupportTicketListItem> Items = new ContextList<SupportTicketListItem>();
		public readonly BoolProperty Inited = new BoolProperty();
		

		/// <summary>
		/// Static, so every instance shares this map from category title to id, and it survives the
		/// form closing.
		/// </summary>
		private static Dictionary<string, int> _ticketTypes = new Dictionary<string, int>();

		protected override void OnEnabled() {
			TitleText.SetLocalizedValue("forms-supportFormContext-title");

			AppViewModel.KayakoSupport.InitConversion(OnInit);

			AppViewModel.KayakoSupport.OnUserUpdated.Subscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketsUpdated.Subscribe(DummyRefresh);

			SearchText.Set(string.Empty);

			StatusFilters.OnItemSelected += DummyRefresh;
			TicketTypeFilters.OnItemSelected += DummyRefresh;
		}

		protected override void OnDisabled() {
			AppViewModel.KayakoSupport.OnUserUpdated.Unsubscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketsUpdated.Unsubscribe(DummyRefresh);

			StatusFilters.OnItemSelected -= DummyRefresh;
			TicketTypeFilters.OnItemSelected -= DummyRefresh;
		}

		private void DummyRefresh()
		{
			if (!AppViewModel.KayakoSupport.IsInited) {
				return;
			}
			
			// Any filter change or data update discards the search text before the list is
			// rebuilt.
			SearchText.Set(string.Empty);
			SetItems();
		}

		private void OnInit() {
				if (AppViewModel.KayakoSupport.TicketCategories == null)
					return;

				_ticketTypes.Clear();
			// Only categories with a null Description become filter entries. Their titles must be
			// unique, since ToDictionary throws on a repeated key.
			_ticketTypes = AppViewModel.KayakoSupport.TicketCategories.Where((ticket => ticket.Description == null)).
						ToDictionary(ticket => ticket.Title, ticket => ticket.Id);

				HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);

				// Slot 0 holds the localized "all" entry, so type titles start at index 1 and
				// drop-down index 0 means no type filter.
				var list = new string[_ticketTypes.Count + 1];
				list[0] = Localizer.Instance.Localize("forms-supportForm-filter-all");
				int iter = 1;
				foreach (var type in _ticketTypes) {
					list[iter] = type.Key;
					iter++;
				}
				TicketTypeFilters.Set(list, 0, false);
				// The order of these labels fixes the Status values: index 0 All, 1 Open, 2
				// NotReaded and 3 Closed.
				StatusFilters.Set(new[] {"forms-supportForm-filter-all", "forms-supportForm-filter-open", "forms-supportForm-filter-notRead", "forms-supportForm-filter-closed"}, 0, true);
				
				Inited.Set(true);
		}

		private void SetItems() {
            // Tickets without a LastPost are never shown. Sorting puts open before closed and
            // unread before read, because false sorts before true, then the newest last post
            // first. For example, an unread open ticket comes before a read open one, whatever
            // their dates.
            var tickets = AppViewModel.KayakoSupport.Tickets.Where((t => IsNeedToDisplay(t) && t.LastPost != null)).
                OrderBy(t => t.IsClosed).ThenBy(t => t.IsRead).ThenByDescending(t => t.LastPost.DateTime);

			Items.Set(tickets);
			HaveTickets.Set(AppViewModel.KayakoSupport.Tickets.Count > 0);
		}

		public void CreateTicket() {
			if (!AppViewModel.KayakoSupport.IsInited) {
				return;
			}

			AppViewModel.Forms.Open(FormType.SupportTicketsManagerForm, new SupportTicketsManagerContext.State { ShowTicketsList = true });
		}

		public void Search() {
			if (!AppViewModel.KayakoSupport.IsInited) {
				return;
			}

			// Both filters go back to their first, unfiltered entry, so the search runs over every
			// ticket type and status.
			StatusFilters.SetIndex(0);
			TicketTypeFilters.SetIndex(0);

			SetItems();
		}

		private bool IsNeedToDisplay(Ticket ticket) {
			var currTicketType = TicketTypeFilters.CurrValue;

			if (TicketTypeFilters.Index != 0) {
				// A selected title that is missing from the map hides every ticket.
				if (!_ticketTypes.ContainsKey(currTicketType) || ticket.TypeId != _ticketTypes[currTicketType])
					return false;
			}

		    // Text made only of whitespace counts as no search; otherwise the subject must contain
		    // the text, ignoring case.
		    if (!string.IsNullOrEmpty(SearchText))
		        if (!string.IsNullOrEmpty(SearchText.Value.Trim()))
		            if (ticket.Subject.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) == -1)
		                return false;

			switch ((Status) StatusFilters.Index) {
				case Status.All:
					return true;
				case Status.Closed:
					return ticket.IsClosed;
				case Status.NotReaded:
					return !ticket.IsRead;
				case Status.Open:
					return !ticket.IsClosed;
			}
			// Reached only for an index outside the four Status values.
			throw new IndexOutOfRangeException("Invalid status filter!");
		}
	}
}
