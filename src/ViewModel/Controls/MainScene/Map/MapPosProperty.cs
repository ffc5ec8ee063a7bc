using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Map
{
	/// <summary>
	/// An observable map cell, such as the cell the map is centred on.
	/// </summary>
	public class MapPosProperty : Property<MapPosStruct>
	{
		public override bool IsValueDifferent(MapPosStruct value)
		{
			return Value.X != value.X || Value.Y != value.Y;
		}
	}
}
