/*
 * Serialized world state of a location: its units and a LastUnitId value.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Units;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.World
{
	public class LocationWorldData
	{
		[Json("i")] public long LastUnitId;
		[Json("u")] public List<Unit> Units;
	}
}
