/*
 * Adviser kinds as bit flags that can be combined, with None meaning no adviser.
 */
using System;

namespace Assets.Model.Base.Gameplay.Messages.Data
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
