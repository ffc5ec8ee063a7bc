/*
 * Holds a shared fixed array of the five global map menu popup types: location, raid location,
 * sector, tower and unit.
 */
using Assets.ViewModel.Base;
namespace Assets.ViewModel
{
    public static class PopupTypesHelper
    {
        public static readonly PopupType[] GlobalMapPopupTypes =
        {
            PopupType.GlobalMapLocationMenuPopup,
            PopupType.GlobalMapRaidLocationMenuPopup,
            PopupType.GlobalMapSectorMenuPopup,
            PopupType.GlobalMapTowerMenuPopup,
            PopupType.GlobalMapUnitMenuPopup
        };
    }
}
