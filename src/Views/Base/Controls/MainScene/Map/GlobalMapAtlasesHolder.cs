/*
 * Tells the atlas holder base which atlas type the global map uses.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Controls.Helpers;

namespace Assets.Views.Base.Controls.MainScene.Map
{
public class GlobalMapAtlasesHolder : AtlasHolderBehavior
{
	public override AtlasTypes AtlasesType
	{
		get { return AtlasTypes.GlobalMap; }
	}
}
}
