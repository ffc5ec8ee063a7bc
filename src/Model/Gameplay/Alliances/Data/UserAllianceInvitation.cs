/*
 * An invitation held by the user: the inviting alliance, the inviter's user id and its date.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class UserAllianceInvitation
	{
		[Json("i")] public long AllianceId;
		[Json("u")] public long InviterUserId;
		[Json("d")] public DateTime Date;

		public UserAllianceInvitation()
		{
		}
	}
}
