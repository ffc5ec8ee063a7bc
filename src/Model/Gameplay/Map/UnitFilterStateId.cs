/*
 * State filter bits; Moving is 3, Incoming|Outgoing, and Any (-1) sets all bits.
 */
using System;

namespace Assets.Model.Gameplay.Map
{
	[Flags]
	public enum UnitFilterStateId
	{
		Any = -1,

		Incoming = 1,

		Outgoing = 2,

		InThisSector = 4,

		InOtherSector = 8,

		Moving = 3
	}
}
