/*
 * Fills one permission-list row from an alliance member and keeps a permission flag the player can
 * flip. Set copies the member's id, rank and the alliance id, looks up the name and level in
 * AppModel.UserNotes, and records the permission passed in. A click inverts that flag and queues
 * OnChange, so listeners read the new HasPermission value.
 */
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Embassy.Members
{
	/// <summary>
	/// One alliance member in the tower troops permission list, with a tick the player toggles.
	/// </summary>
	public class MemberPermissionListItemContext : SimpleContext
	{
		public readonly EventNoExcept OnChange = new EventNoExcept("MemberPermissionListItemContext.OnChange");

		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly IntProperty RankIndex = new IntProperty();
		public readonly BoolProperty HasPermission = new BoolProperty();

		public long MemberId { get; private set; }
		public long AllianceId { get; private set; }
		public AllianceMemberRankId Rank { get; private set; }

		public MemberPermissionListItemContext Set(UserReadContext user, AllianceMember member, long allianceId, bool hasPermission)
		{
			MemberId = member.UserId;
			AllianceId = allianceId;
			Rank = member.RankId;
			// RankIndex holds the rank's numeric enum value in an observable property, beside the
			// plain Rank.
			RankIndex.Set((int)member.RankId);
			// If AppModel.UserNotes has no note for the member, the row gets an empty name and
			// level 0 instead of failing.
			var note = AppModel.UserNotes[member.UserId];
			Name.Set(note == null ? string.Empty : note.SectorName);
			Level.Set(note == null ? 0 : note.Level);
			HasPermission.Set(hasPermission);
			// Returns itself, so a list can create and fill a row in one expression.
			return this;
		}

		public void OnPermissionClick()
		{
			HasPermission.Set(!HasPermission.Value);
			OnChange.Enqueue();
		}
	}
}
