/*
 * Static list of bonus types, each with an id and a reward.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticBonusData
	{
		[Json("t")]
		public List<BonusType> BonusTypes;
	}
}
