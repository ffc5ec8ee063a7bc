/*
 * Global map popup view for GlobalMapLocationMenuContext, identified as
 * PopupType.GlobalMapLocationMenuPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Popups.GlobalMap
{
    public class GlobalMapLocationMenuPopup : Base.Common.Popup<GlobalMapLocationMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapLocationMenuPopup; }
        }
    }
}
