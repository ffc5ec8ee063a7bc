using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	/// <summary>
	/// An observable block of map cells, such as the part of the map in view.
	/// </summary>
	public class MapRectProperty : Property<MapRectStruct>
	{
		public MapRect GetRect()
		{
			var value = Value;
			return new MapRect(value.X1, value.Y1, value.X2, value.Y2);
		}

		public override bool IsValueDifferent(MapRectStruct value)
		{
			var current = Value;
			return current.X1 != value.X1 || current.Y1 != value.Y1 || current.X2 != value.X2 || current.Y2 != value.Y2;
		}
	}
}
