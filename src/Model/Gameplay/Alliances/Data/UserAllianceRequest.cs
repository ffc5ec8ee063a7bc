/*
 * The user's request to one alliance, identified by id, with its date.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class UserAllianceRequest
	{
		[Json("i")] public long AllianceId;
		[Json("d")] public DateTime Date;

		public UserAllianceRequest()
		{
		}
	}
}
