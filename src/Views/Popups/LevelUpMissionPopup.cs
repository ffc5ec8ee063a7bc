/*
 * Popup view for LevelUpMissionContext; its Type property reports PopupType.LevelUpMissionPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.Views.Popups
{
    public class LevelUpMissionPopup : Base.Common.Popup<LevelUpMissionContext>
    {
        public override PopupType Type
        {
            get { return PopupType.LevelUpMissionPopup; }
        }
    }
}
