/*
 * A serializable bonus record holding a bonus type id, its date and its reward resources.
 */
using System;
using Assets.Model.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Stats
{
	public class Bonus
	{
		[Json("i")]
		public int BonusTypeId;

		[Json("d")]
		public DateTime Date;

		[Json("r")]
		public Resources Reward;
	}
}
