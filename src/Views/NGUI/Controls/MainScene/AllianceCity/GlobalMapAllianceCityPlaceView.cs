using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.NGUI.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.AllianceCity
{
    /// <summary>
    /// A free place for the alliance city on the map, shown in both map modes.
    /// </summary>
    public class GlobalMapAllianceCityPlaceView : OverallMapView<GlobalMapAllianceCityPlaceContext>
    {
        public SpriteRenderer Image;

        public override SpriteRenderer ImageRenderer
        {
            get { return Image; }
        }
    }
}
