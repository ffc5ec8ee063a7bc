/*
 * Global map popup view for GlobalMapRaidLocationMenuContext; its Type property reports
 * PopupType.GlobalMapRaidLocationMenuPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.ViewModel.Popups.GlobalMap;

namespace Assets.Views.Popups.GlobalMap
{
    public class GlobalMapRaidLocationMenuPopup : Base.Common.Popup<GlobalMapRaidLocationMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapRaidLocationMenuPopup; }
        }
    }
}
