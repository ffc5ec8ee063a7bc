using System.Collections.Generic;
using Assets.Model.Gameplay.LoyalityProgram.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticLoyalityProgramData
	{
		[Json(Key = "p")]
		public List<LoyalityProgramDay> LoyalityProgramDays;

		[Json(Key = "d")]
		public int MaxLoyalityProgramDay;
	}
}
