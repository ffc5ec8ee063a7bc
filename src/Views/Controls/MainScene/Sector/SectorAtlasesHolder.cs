/*
 * Atlas holder behaviour whose type is the sector atlas type.
 */
using Assets.Views.Controls.Helpers;

namespace Assets.Views.Controls.MainScene.Sector
{
    public class SectorAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType
        {
            get { return AtlasTypes.Sector; }
        }
    }
}
