/*
 * Binds one TicketPost to a chat row in the support dialog: who wrote it, when, its text, whether
 * it has attachments and, for survey rows, a star rating the user can submit. Set copies the post
 * into the bound properties and keeps it for the click handlers. Those handlers download the
 * post's first attachment or send the rating for its RateTicketId.
 */
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using KayakoRestApi.Core.Tickets;

namespace Assets.ViewModel.Base.Forms.Faq {
	public class SupportDialogListItem : MessageListItem, ISettableContext<TicketPost> {

		private TicketPost _post;

		public readonly BoolProperty HasAttachments = new BoolProperty();
		public readonly BoolProperty IsSurveyComment = new BoolProperty();
		public readonly StringProperty Comment = new StringProperty();
		public readonly BoolProperty IsRated = new BoolProperty();
		public readonly StarsHolderContext RateContext = new StarsHolderContext();

		public void Set(TicketPost post) {

			if (post == null)
				return;

			_post = post;

			IsNpcMessage.Set(post.IsAdministrator);
			MessageTime.Set(Localizer.GetLocalDateTimeString(post.DateTime));
			MessageOwner.Set(!IsNpcMessage);
			HasAttachments.Set(post.HasAttachments);
			IsSurveyComment.Set(post.IsSurveyComment);
			// A survey comment whose contents are exactly "-" shows no text.
			MessageText.Set(post.IsSurveyComment && post.Contents != null && post.Contents.Equals("-") ? null : post.Contents);

			if (IsSurveyComment) {
				RateContext.Set(new StarsHolderContext.State {IsCanSelectRating = true, Rating = post.Rating});
			}

			// A post with Id 0, such as the placeholder survey row built by
			// SupportDialogFormContext, counts as not rated.
			IsRated.Set(post.Id != 0);
		}

		public void OnAttachClick() {
			if (_post == null || !_post.HasAttachments)
				return;

			// Only the first attachment is loaded, even when the post has several.
			var attach = _post.Attachments[0];

			AppViewModel.KayakoSupport.LoadAttachment(attach.Id, attach.TicketPostId, attach.TicketId, () => {
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok, true, null, null, null, false,
					ButtonColor.Red);
			});
		}

		public void OnRateSend() {
			// A null comment becomes empty, so a rating can be sent without any text.
			Comment.Set(Comment.Value != null ? Comment.Value.Trim() : string.Empty);

			if (!RateContext.IsCorrectRating) {
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-invalidRating"), DialogResult.Ok, true, null, null, null, false,
					ButtonColor.Red);
				return;
			}

			// Uses RateTicketId rather than the post Id, so the placeholder row rates the ticket
			// it was built for.
			AppViewModel.KayakoSupport.RateTicket(_post.RateTicketId, RateContext.Rating, Comment);
			Comment.Set(string.Empty);
		}
	}
}
