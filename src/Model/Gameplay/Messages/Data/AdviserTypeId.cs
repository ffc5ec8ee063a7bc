/*
 * Adviser flags, one bit each from 1 to 16, e.g. Military|Trade is 3.
 */
using System;

namespace Assets.Model.Gameplay.Messages.Data
{
	[Flags]
	public enum AdviserTypeId
	{
		None = 0,

		Military = 1,

		Trade = 2,

		Diplomatic = 4,

		Scientific = 8,

		Administrative = 16
	}
}
