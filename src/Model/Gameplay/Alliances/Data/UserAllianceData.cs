/*
 * Holds the user's own alliance standing: alliance id and rank, two permission flags, pending
 * requests and invitations, mobilizer counters, join and leaving dates, bought extensions and
 * missions. Update replaces every field from a server copy and asks the alliance model to refresh
 * when the alliance id changes for a non-invited rank. CalcHash folds most of these fields into
 * one int, so two copies can be compared cheaply.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
    public class UserAllianceData : IUpdatable<UserAllianceData>
	{
		[Json("i")] public long? AllianceId;
		[Json("r")] public AllianceMemberRankId? RankId;
		[Json("c")] public bool CanUseAntigen;
		[Json("w")] public bool CanMakeDiplomaticDecisions;
		[Json("a")] public List<UserAllianceRequest> Requests;
		[Json("n")] public List<UserAllianceInvitation> Invitations;

		[Json("mc")] public int MobilizersCount;
		[Json("d")] public bool MobilizersWasGiven;
		[Json("j")] public DateTime? JoinDate;
		[Json("l")] public bool LastVisitTimeChanged;
		[Json("g")] public bool? AchievementsWereGranted;
		[Json("e")] public List<BoughtAllianceExtension> BoughtExtensions;
		[Json("t")] public bool IsTrial;
		[Json("u")] public int TowerUpdatesToday;
		[Json("v")] public DateTime? LeavingDate;
		[Json("hp")] public DateTime? LastHistoryProcessedDate;
		// Key chosen in the style of the sibling keys; no copy shows it.
		[Json("ms")] public List<Assets.Model.Base.Gameplay.Alliances.Data.AllianceMissionForUser> Missions;
		public UserAllianceData() {}

		/// <summary>
		/// Lists are assigned by reference, so the source's lists are shared afterward. A refresh
		/// that changes the membership has the alliance reconciled, as sign-in does.
		/// </summary>
		public void Update(UserEditContext user, UserAllianceData other)
		{
			// Must be computed before the next line overwrites AllianceId. Nullable comparison:
			// null to 42 gives true (joined), 42 to null gives true (left), 42 to 42 gives false.
			bool joinedOrLeft = AllianceId != other.AllianceId;
			AllianceId = other.AllianceId;
			RankId = other.RankId;
			CanUseAntigen = other.CanUseAntigen;
			CanMakeDiplomaticDecisions = other.CanMakeDiplomaticDecisions;
			MobilizersCount = other.MobilizersCount;
			MobilizersWasGiven = other.MobilizersWasGiven;
			JoinDate = other.JoinDate;
			LastVisitTimeChanged = other.LastVisitTimeChanged;
			AchievementsWereGranted = other.AchievementsWereGranted;
			TowerUpdatesToday = other.TowerUpdatesToday;
			LeavingDate = other.LeavingDate;
			IsTrial = other.IsTrial;
			LastHistoryProcessedDate = other.LastHistoryProcessedDate;

			Requests = other.Requests;
			Invitations = other.Invitations;
			BoughtExtensions = other.BoughtExtensions;
			Missions = other.Missions;

			// RankId already holds the new value here, so a user who is only invited to the new
			// alliance triggers no refresh.
			if (joinedOrLeft && RankId != AllianceMemberRankId.Invited)
				user.Alliance.RefreshAlliance();
		}

		public int CalcHash()
		{
			// Each step multiplies by 397 and XORs in the next field; products past int range wrap
			// under C#'s default unchecked arithmetic. A null nullable hashes to 0, so with
			// AllianceId null the seed is 0 and the next step is just RankId's hash.
			// LastHistoryProcessedDate and Missions are not folded in, so changing only them
			// leaves the hash as it was.
			var hash = AllianceId.GetHashCode();
			hash = hash * 397 ^ RankId.GetHashCode();
			hash = hash * 397 ^ CanUseAntigen.GetHashCode();
			hash = hash * 397 ^ CanMakeDiplomaticDecisions.GetHashCode();
			hash = hash * 397 ^ MobilizersCount;
			hash = hash * 397 ^ MobilizersWasGiven.GetHashCode();
			hash = hash * 397 ^ JoinDate.GetHashCode();
			hash = hash * 397 ^ LastVisitTimeChanged.GetHashCode();
			hash = hash * 397 ^ AchievementsWereGranted.GetHashCode();
			hash = hash * 397 ^ TowerUpdatesToday.GetHashCode();
			hash = hash * 397 ^ LeavingDate.GetHashCode();
			hash = hash * 397 ^ IsTrial.GetHashCode();
			// A null list contributes 0, so null and a list hashing to 0 give the same result.
			hash = hash * 397 ^ (Requests == null ? 0 : UpdatableUtils.CalcHash(Requests, null));
			hash = hash * 397 ^ (Invitations == null ? 0 : UpdatableUtils.CalcHash(Invitations, null));
			hash = hash * 397 ^ (BoughtExtensions == null ? 0 : UpdatableUtils.CalcHash(BoughtExtensions, null));

			return hash;
		}
    }
}
