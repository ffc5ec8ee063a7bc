/*
 * Holds, from JSON, the number of clicks each drawing part needs.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticDrawingData
	{
		[Json("c")]
		public int[] ClicksPerDrawingPart;
	}
}
