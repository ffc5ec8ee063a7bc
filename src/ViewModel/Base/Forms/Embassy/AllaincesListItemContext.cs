/*
 * Rating list row for an alliance that can also carry a pending invitation or act as a section
 * header. SetIvitation fills the base rating data for the invitation's alliance, marks the row as
 * an invitation, and stores its list index and the inviter's sector name. The remove button hands
 * the index and invitation to an outside callback. The accept button either runs the accept
 * command or shows an alert when accepting was not allowed.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Common.Misc;
using System;

namespace Assets.ViewModel.Base.Forms.Embassy
{
	public class AllaincesListItemContext : RatingItemContext
	{
		#region Fields

		/// <summary>
		/// Public callback that receives the row's index and invitation. The owning list assigns
		/// it, and OnRemoveInvite does nothing while it is null.
		/// </summary>
		public Action<int, UserAllianceInvitation> OnRemoveInvitationClick;

		/// <summary>
		/// False until SetIvitation runs, so a row without an invitation shows the alert on accept
		/// and never reads Invitation.Value.
		/// </summary>
		private bool _canAccept;

		public readonly IntProperty Id = new IntProperty();
		public readonly Property<UserAllianceInvitation> Invitation = new Property<UserAllianceInvitation>();
		public readonly StringProperty InviterName = new StringProperty();
		public readonly StringProperty HeaderText = new StringProperty();
		public readonly BoolProperty ShowHeader = new BoolProperty();
		public readonly BoolProperty IsInvitation = new BoolProperty();

		#endregion

		public AllaincesListItemContext()
		{
		}

		#region Public

		public void SetIvitation(UserReadContext user, UserAllianceInvitation invitation, int index, bool canAcceptInvate = true)
		{
			// A null user or invitation leaves every value, including the accept flag, as it was.
			if (user == null || invitation == null)
				return;

            _canAccept = canAcceptInvate;

			Set(user, invitation.AllianceId);
			IsInvitation.Set(true);
			Id.Set(index);
			Invitation.Set(invitation);
			// If no note exists for the inviter, InviterName keeps its earlier text.
			UserNote inviter = AppModel.UserNotes[invitation.InviterUserId];
			if (inviter != null)
				InviterName.Set(inviter.SectorName);
		}

		public void SetHeader(string header)
		{
			// Only turns the header on; any invitation values set earlier stay in place.
			ShowHeader.Set(true);
			HeaderText.Set(header);
		}

		public void OnRemoveInvite()
		{
			if (OnRemoveInvitationClick != null)
				OnRemoveInvitationClick(Id.Value, Invitation.Value);
		}

		public void OnAcceptInvite()
		{
            // Accepting sends the command for the invitation's alliance. When accepting is not
            // allowed, a localized OK alert is shown instead.
            if (_canAccept)
                new AcceptAllianceInvitationCmd(Invitation.Value.AllianceId).Execute();
            else
                AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                {
                    Buttons = DialogResult.Ok,
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-embassy-alliance-joinNewAllianceOfOld"),
                });
		}
		#endregion
	}
}
