/*
 * Owner filter bits 1, 2 and 4; Any is -1, which has every bit set.
 */
using System;

namespace Assets.Model.Gameplay.Map
{
	[Flags]
	public enum UnitFilterOwnerId
	{
		Any = -1,

		ThisUser = 1,

		Ally = 2,

		Enemy = 4
	}
}
