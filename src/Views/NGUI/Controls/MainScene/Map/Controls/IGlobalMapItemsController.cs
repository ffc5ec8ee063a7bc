using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    /// <summary>
    /// One layer of map items as the map view drives it: busy while its items are being shown,
    /// rebuilt when the map's virtual origin moves, unbound with the map.
    /// </summary>
    public interface IGlobalMapItemsController
    {
        BoolProperty IsActivationRunning { get; }
        void ForceUpdate();
        void Unbind();
    }
}
