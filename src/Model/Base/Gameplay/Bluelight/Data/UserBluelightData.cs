/*
 * Keeps a user's bluelight states keyed by event id, together with an overflow points value and
 * the last bluelight event id. Update merges the dictionary through UpdatableUtils.UpdateAll and
 * copies the two scalars directly.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
	public class UserBluelightData : IUpdatable<UserBluelightData>
	{
		/// <summary>
		/// BluelightList for all event ids.
		/// </summary>
		[Json.JsonAttribute("d")]
		public Dictionary<long, BluelightState> BluelightByEventIds;

		[Json.JsonAttribute("p")]
		public double PointsOverflow;

		[Json.JsonAttribute("l")]
		public long LastBluelightEventId;

		public UserBluelightData()
		{
		}

		public void Update(UserEditContext user, UserBluelightData other)
		{
			// The lambda receives the user context, the key and the entry, and queues the entry on
			// OnOpened.
			UpdatableUtils.UpdateAll(user, ref BluelightByEventIds, other.BluelightByEventIds, (u, k, e) =>
			{
				u.Bluelight.OnOpened.Enqueue(e);
			}, null, null);
			PointsOverflow = other.PointsOverflow;
			LastBluelightEventId = other.LastBluelightEventId;
		}

		public int CalcHash()
		{
			int hash = PointsOverflow.GetHashCode();
			hash = hash * 397 ^ LastBluelightEventId.GetHashCode();
			// Each entry contributes its key hash * 397 ^ its value's GetHashCode. A null
			// dictionary contributes 0.
			hash = hash * 397 ^ (BluelightByEventIds != null ? UpdatableUtils.CalcHash(BluelightByEventIds, kvp => kvp.Key.GetHashCode() * 397 ^ kvp.Value.GetHashCode()) : 0);
			return hash;
		}
	}
}
