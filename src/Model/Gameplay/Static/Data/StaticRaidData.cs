/*
 * Holds raid location types; GetLocationType returns the first one whose Id matches, or default
 * when none does.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticRaidData
	{
		[Json("t")]
		public List<RaidLocationType> RaidLocationTypes;

		public RaidLocationType GetLocationType(RaidLocationTypeId typeId)
		{
			return RaidLocationTypes.FirstOrDefault(l => l.Id == typeId);
		}
	}
}
