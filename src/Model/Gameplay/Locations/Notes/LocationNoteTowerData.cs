/*
 * Serialized tower part of a location note: its level and an optional consumption start time.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Locations.Notes
{
	public class LocationNoteTowerData
	{
		[Json("l")] public int Level;
		[Json("c")] public DateTime? ConsumptionStartTime;
	}
}
