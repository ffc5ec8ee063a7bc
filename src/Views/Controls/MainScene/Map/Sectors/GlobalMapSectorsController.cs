/*
 * An item controller for sectors that names each updated view "Sector#" plus its note id, so
 * sectors can be told apart in the scene hierarchy.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;

namespace Assets.Views.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorsController : GlobalMapItemsController<GlobalMapSectorView, GlobalMapSectorContext>
    {
        protected override void OnViewUpdated(GlobalMapSectorView created, GlobalMapSectorContext cx)
        {
            created.gameObject.name = "Sector#" + cx.NoteId;
        }
    }
}
