/*
 * Marks its atlases as the global map kind by returning AtlasTypes.GlobalMap as AtlasesType.
 */
using Assets.Views.Controls.Helpers;

namespace Assets.Views.Controls.MainScene.Map
{
    public class GlobalMapAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType
        {
            get { return AtlasTypes.GlobalMap; }
        }
    }
}
