/*
 * Exposes the alliance's membership data: member limit, entry settings, language, members,
 * received requests and sent invitations. UpdateImpl rebinds the data and enqueues all three
 * change events. The read-only base offers getters and read-only views. The subclass edits the
 * shared lists and enqueues the matching event after each list change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Model.Common.Events;

namespace Assets.Model.Gameplay.Alliances
{
	public abstract class MembershipWrapperReadOnly : IAllianceWrapper
	{
		protected AllianceMembershipData MembershipData;

		public UserEvent MembersChanged = new UserEvent("Membership.MembersChanged");
		public UserEvent RequestsChanged = new UserEvent("Membership.RequestsChanged");
		public UserEvent IvitationsChanged = new UserEvent("Membership.IvitationsChanged");

		/// <summary>
		/// The whole data object may be replaced here, so every event is enqueued for listeners to
		/// re-read.
		/// </summary>
		void IAllianceWrapper.UpdateImpl(Alliance alliance)
		{
			MembershipData = alliance.GameData.MembershipData.MustBeUpdatable();
			MembersChanged.Enqueue();
			RequestsChanged.Enqueue();
			IvitationsChanged.Enqueue();
		}

		public int MembersLimit { get { return MembershipData.MembersLimit; } }

	    public bool NewMembersEnabled { get { return MembershipData.NewMembersEnabled; } }

	    public int? RequiredMemberLevel { get { return MembershipData.RequiredMemberLevel; } }

	    public AllianceLanguage Language { get { return MembershipData.Language; } }

	    /// <summary>
	    /// AsReadOnly wraps the live list without copying, so a view taken earlier shows later Add
	    /// and RemoveAll calls.
	    /// </summary>
	    public ReadOnlyCollection<AllianceMember> Members { get { return MembershipData.Members.AsReadOnly(); } }

	    public ReadOnlyCollection<AllianceRequest> Requests { get {return MembershipData.RequestsReceived.AsReadOnly(); } }

	    public ReadOnlyCollection<AllianceInvitation> Invitations { get {return MembershipData.InvitationsSent.AsReadOnly(); } }

	    /// <summary>
	    /// Linear search over members; returns null when the user is not a member.
	    /// </summary>
	    public AllianceMember GetMember(long userId) { return this.Members.FirstOrDefault(m => m.UserId == userId); }
	}

	public class MembershipWrapper : MembershipWrapperReadOnly
	{
		public void RemoveRequestReceived(AllianceRequest request)
		{
			// Matches by UserId, not by reference, so every request from that user is removed; the
			// event is enqueued even if nothing matched.
			MembershipData.RequestsReceived.RemoveAll(allianceRequest => allianceRequest.UserId == request.UserId);
			RequestsChanged.Enqueue();
		}

		public void RemoveAllRequestReceived()
		{
			MembershipData.RequestsReceived.Clear();
			RequestsChanged.Enqueue();
		}

		public void AddInvitation(AllianceInvitation invitation)
		{
			// No duplicate check; two invitations for one user both go when RemoveInvitation is
			// called for that user.
			MembershipData.InvitationsSent.Add(invitation);
			IvitationsChanged.Enqueue();
		}

		public void RemoveInvitation(AllianceInvitation invitation)
		{
			MembershipData.InvitationsSent.RemoveAll(i => i.UserId == invitation.UserId);
			IvitationsChanged.Enqueue();
		}

		public void AddMember(AllianceMember member)
		{
			MembershipData.Members.Add(member);
			MembersChanged.Enqueue();
		}

		/// <summary>
		/// Removes every member entry with that UserId and enqueues MembersChanged whether or not
		/// one was found.
		/// </summary>
		public void RemoveMember(AllianceMember member)
		{
			MembershipData.Members.RemoveAll(m => m.UserId == member.UserId);
			MembersChanged.Enqueue();
		}

		/// <summary>
		/// These new properties hide the base getters and add setters that only a
		/// MembershipWrapper-typed reference can reach. The setters write straight to the data and
		/// enqueue no event.
		/// </summary>
		public new int MembersLimit { get { return MembershipData.MembersLimit; } set { MembershipData.MembersLimit = value; } }

		public new bool NewMembersEnabled { get { return MembershipData.NewMembersEnabled; } set { MembershipData.NewMembersEnabled = value; } }

		public new int? RequiredMemberLevel { get { return MembershipData.RequiredMemberLevel; } set { MembershipData.RequiredMemberLevel = value; } }

		public new AllianceLanguage Language { get { return MembershipData.Language; } set { MembershipData.Language = value; } }
	}
}
