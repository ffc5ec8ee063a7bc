/*
 * Global map popup view for GlobalMapSectorMenuContext; its Type reports
 * PopupType.GlobalMapSectorMenuPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.ViewModel.Popups.GlobalMap;

namespace Assets.Views.Popups.GlobalMap
{
    public class GlobalMapSectorMenuPopup : Base.Common.Popup<GlobalMapSectorMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapSectorMenuPopup; }
        }
    }
}
