/*
 * Three optional event filter criteria; each is nullable, so any can stay unset.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
    public class EventsFilter
    {
		[Json("t")] public KnownAllianceType? EventType;
		[Json("a")] public bool? Active;
		[Json("w")] public bool? LastWeek;

		public EventsFilter()
		{
		}
    }
}
