using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticDrawingData
	{
		[Json(Key = "c")]
		public int[] ClicksPerDrawingPart;
	}
}
