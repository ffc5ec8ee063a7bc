/*
 * Static black market data gains prizes keyed by int, read from JSON field "fp".
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public partial class StaticBlackMarketData
	{
        [Json("fp")]
        public Dictionary<int, UserPrize> StaticBonusPacks;
	}
}
