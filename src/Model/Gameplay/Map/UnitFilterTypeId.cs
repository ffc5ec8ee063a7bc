/*
 * Type filter bits 1, 2 and 4; Any and None are both -1, so they are equal values.
 */
using System;

namespace Assets.Model.Gameplay.Map
{
	[Flags]
	public enum UnitFilterTypeId
	{
		Any = -1,

		None = -1,

		Troops = 1,

		Trading = 2,
		Military = 4
	}
}
