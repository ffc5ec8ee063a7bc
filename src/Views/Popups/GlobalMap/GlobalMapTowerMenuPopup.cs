/*
 * Global map popup view for GlobalMapTowerMenuContext, identified as
 * PopupType.GlobalMapTowerMenuPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Popups.GlobalMap
{
    public class GlobalMapTowerMenuPopup : Base.Common.Popup<GlobalMapTowerMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapTowerMenuPopup; }
        }
    }
}
