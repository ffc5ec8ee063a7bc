/*
 * Flag bits from 1 to 256, e.g. Left|Top is 3; no member is 0.
 */
using System;

namespace Assets.Model.Gameplay.Static.Data
{
	[Flags]
	public enum Part
	{
		Left = 1,

		Top = 2,

		Right = 4,

		Bottom = 8,

		Square = 16,

		ShortSimple = 32,

		ShortExtended = 64,

		Long = 128,

		IsLongExtended = 256
	}
}
