/*
 * One entry of a tower's AntigenMutationHistory: who spent how much antigen, and when.
 * MutateTroopsCmd appends the server's copy.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Towers
{
	public class AntigenMutation
	{
		[Json("u")] public long UserId;
		[Json("d")] public DateTime Date;
		[Json("a")] public double AntigenSpent;
	}
}
