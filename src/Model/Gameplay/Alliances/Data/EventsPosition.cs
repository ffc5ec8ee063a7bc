/*
 * Optional event type and active flag, plus a score range from MinScores to MaxScores.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
    public class EventsPosition
    {
		[Json("t")] public KnownAllianceType? EventType;
		[Json("a")] public bool? Active;
		[Json("l")] public long MinScores;
		[Json("h")] public long MaxScores;

		public EventsPosition()
		{
		}
    }
}
