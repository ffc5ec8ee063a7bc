/*
 * Row in the embassy's alliance list that adds an optional header and optional invitation data to
 * a rating row. SetIvitation stores the invitation with its alliance id, OnAcceptInvite sends the
 * accept command for that alliance, and OnRemoveInvite hands the row id and invitation to a
 * callback set by the owner.
 */
using System;
using Assets.Model;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.ViewModel.Forms.Embassy
{
	public class AllaincesListItemContext : RatingItemContext
	{
		public readonly IntProperty Id = new IntProperty();
		public readonly Property<UserAllianceInvitation> Invitation = new Property<UserAllianceInvitation>();
		public readonly StringProperty InviterName = new StringProperty();

		// заголовок
		public readonly StringProperty HeaderText = new StringProperty();
		public readonly BoolProperty ShowHeader = new BoolProperty();
		public readonly BoolProperty IsInvitation = new BoolProperty();

		/// <summary>
		/// Set by the list owner; while it is null, removing does nothing.
		/// </summary>
		public Action<int, UserAllianceInvitation> OnRemoveInvitationClick;
		private long _allianceId;

		public void SetIvitation(string inviterName, UserAllianceInvitation invitation, int id, long allianceId)
		{
			IsInvitation.Set(true);
			_allianceId = allianceId;
			Id.Set(id);
			Invitation.Set(invitation);
			InviterName.Set(inviterName);
		}

		public void SetHeader(string header)
		{
			ShowHeader.Set(true);
			HeaderText.Set(header);
		}

		public void OnRemoveInvite()
		{
			if (OnRemoveInvitationClick != null)
				OnRemoveInvitationClick(Id.Value, Invitation.Value);
		}
		/// <summary>
		/// Uses the alliance id stored by SetIvitation; without that call the id is zero.
		/// </summary>
		public void OnAcceptInvite()
		{
			new AcceptAllianceInvitationCmd(_allianceId).Execute();
		}
	}
}
