using System.Collections.ObjectModel;
using Assets.Views.Controls;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Sector
{
    /// <summary>
    /// The sector module as the rest of the main scene reaches it (MainSceneView.Modules.Sector).
    /// </summary>
    public interface ISectorManager
    {
        DragCamera DragCamera { get; }
        ReadOnlyCollection<GameObject> BuildingDetailsTemplates { get; }
        Vector2 SlotsOffset { get; }
    }
}
