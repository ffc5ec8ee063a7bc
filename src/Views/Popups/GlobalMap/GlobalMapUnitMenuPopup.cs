/*
 * Global map popup view for GlobalMapUnitMenuContext, identified as
 * PopupType.GlobalMapUnitMenuPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;

namespace Assets.Views.Popups.GlobalMap
{
    public class GlobalMapUnitMenuPopup : Base.Common.Popup<GlobalMapUnitMenuContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GlobalMapUnitMenuPopup; }
        }
    }
}
