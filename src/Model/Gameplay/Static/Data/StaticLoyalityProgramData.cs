/*
 * Holds the loyalty program's per-day entries and its highest day number, read from JSON.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticLoyalityProgramData
	{
		[Json("p")]
		public List<LoyalityProgramDay> LoyalityProgramDays;

		[Json("d")]
		public int MaxLoyalityProgramDay;
	}
}
