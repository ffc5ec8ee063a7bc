/*
 * Specialises the generic map items controller for sectors, naming each updated view's GameObject
 * "Sector#" plus its note id.
 */
using Assets.Views.Base.Controls.MainScene.Map.Towers;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Sectors
{
    public class GlobalMapSectorsController : Assets.Views.Base.Controls.MainScene.Map.Controls.GlobalMapItemsController<GlobalMapSectorView, GlobalMapSectorContext>
    {
        protected override void OnViewUpdated(GlobalMapSectorView created, GlobalMapSectorContext cx)
        {
            created.gameObject.name = "Sector#" + cx.NoteId;
        }
    }
}
