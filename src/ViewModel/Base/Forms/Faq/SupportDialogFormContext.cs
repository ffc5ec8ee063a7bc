/*
 * Shows one support ticket as a conversation and lets the user reply, attach an image or rate a
 * closed ticket. The ticket arrives as the form state, and its posts come from
 * AppViewModel.KayakoSupport as SupportDialogListItem rows. Support events are subscribed in
 * OnEnabled and removed in OnDisabled with the same handlers, so the form reacts to them only
 * while it is shown. Post, rate and ticket events all go to DummyRefresh, which rebuilds the rows
 * for the shown ticket. Attachment events only toggle ShowAttach.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using System.Collections.Generic;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq {
	public class SupportDialogFormContext : FormContext<Ticket>
	{
		public readonly StringProperty Message = new StringProperty();
		public readonly StringProperty RateMessage = new StringProperty();
		public readonly BoolProperty ShowAttach = new BoolProperty();
		public readonly BoolProperty ShowRate = new BoolProperty();
		public readonly BoolProperty IsCanWrtiteNewMessage = new BoolProperty();
		public readonly ContextList<SupportDialogListItem> Items = new ContextList<SupportDialogListItem>();

		protected override void OnEnabled() {
			TitleText.SetLocalizedValue("forms-supportDialogForm-title");

			Message.Set(string.Empty);
			RateMessage.Set(string.Empty);

			ShowAttach.Set(false);
			ShowRate.Set(false);

			AppViewModel.KayakoSupport.OnPostsUpdated.Subscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnRateStatusUpdated.Subscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketUpdated.Subscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnAttachmentUpdated.Subscribe(AttachmentRefresh);
			
			// Called once here because the OnItemsChanged handler is attached only on the next
			// line, so it would not cover the first state.
			UpdateItemsState();
			Items.OnItemsChanged += UpdateItemsState;
		}

		protected override void OnDisabled() {
			AppViewModel.KayakoSupport.OnPostsUpdated.Unsubscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnRateStatusUpdated.Unsubscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnTicketUpdated.Unsubscribe(DummyRefresh);
			AppViewModel.KayakoSupport.OnAttachmentUpdated.Unsubscribe(AttachmentRefresh);

			// An attachment that was picked but not sent is dropped when the form closes.
			AppViewModel.KayakoSupport.ClearAttachment();

			Items.OnItemsChanged -= UpdateItemsState;
			Items.Clear();
		}

		protected override void OnStateChanged()
		{
			if (CurrentState == null)
				return;

			// Shows any posts already held for this ticket at once, then asks for them to be
			// loaded; a later OnPostsUpdated for this id rebuilds the rows.
			DummyRefresh(CurrentState.Id);
			AppViewModel.KayakoSupport.TryLoadPosts(CurrentState);
		}

		private void DummyRefresh(int id) {
			// Events carry a ticket id, and ids other than the shown ticket's are ignored.
			if (CurrentState == null || CurrentState.Id != id)
				return;

			var posts = AppViewModel.KayakoSupport.GetPostsByTicketId(CurrentState.Id);
			
			// With no post list for the ticket, the current rows are kept as they are.
			if (posts == null)
				return;

			Items.Clear();
			// ShowRate must be set before Items.Set, because GetItems is a lazy iterator that
			// reads ShowRate while Items enumerates it.
			ShowRate.Set(CurrentState.IsClosed && CurrentState.NeedRate);
			Items.Set(GetItems(posts));
		}

		private void AttachmentRefresh() {
			ShowAttach.Set(AppViewModel.KayakoSupport.HasAttachemt);
		}

		private IEnumerable<TicketPost> GetItems(IEnumerable<TicketPost> messages)
		{
			if (messages != null) {
				foreach (var post in messages) {
					yield return post;
				}
			}

			if (ShowRate) {
				// Appends a placeholder survey row after the real posts. Its Id stays 0, so
				// SupportDialogListItem shows it as not yet rated, with five stars preselected and
				// RateTicketId pointing back to this ticket.
				yield return new TicketPost {IsSurveyComment = true, Rating = 5, RateTicketId = CurrentState.Id};
			}
			
		}

		public void OnSend()
		{
			// Trimmed first, so a message made only of whitespace counts as empty.
			Message.Set(Message.Value.Trim());

			// An attachment without text is refused with a message box, while an empty message
			// with no attachment is ignored without any message.
			if (AppViewModel.KayakoSupport.HasAttachemt && string.IsNullOrEmpty(Message)) {
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-emptyMessageWithAttachment"), DialogResult.Ok, true, null, null, null, false, 
					ButtonColor.Red);
				return;
			}

			if (string.IsNullOrEmpty(Message))
				return;

			AppViewModel.KayakoSupport.AddPost(CurrentState.Id, Message);
			Message.Set(string.Empty);
		}

		public void OnChooseImage() {
			// The callback passed here shows the permissions-not-granted message box.
			AppViewModel.KayakoSupport.ChooseAttachment(() => {
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok, true, null, null, null, false, 
					ButtonColor.Red);
			});
		}

		public void OnAttachClick() {
			AppViewModel.KayakoSupport.ClearAttachment();
		}
		
		public void UpdateItemsState() {
			IsCanWrtiteNewMessage.Set(!CurrentState.IsClosed);
		}
	}
}
