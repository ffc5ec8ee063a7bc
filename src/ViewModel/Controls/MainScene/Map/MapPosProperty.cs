using Assets.Model.Base.Gameplay.Map;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	/// <summary>
	/// An observable map cell, such as the cell the map is centred on.
	/// </summary>
	public class MapPosProperty : Property<MapPosStruct>
	{
		/// <summary>
		/// A null position becomes the default (0, 0).
		/// </summary>
		public bool Set(MapPos value)
		{
			return value == null ? Set(new MapPosStruct()) : Set(new MapPosStruct(value));
		}

		public MapPos GetPos()
		{
			return new MapPos { X = Value.X, Y = Value.Y };
		}

		public override bool IsValueDifferent(MapPosStruct value)
		{
			return Value.X != value.X || Value.Y != value.Y;
		}
	}
}
