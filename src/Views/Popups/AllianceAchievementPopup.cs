/*
 * Popup view for AllianceAchievementPopupContext, identified as
 * PopupType.AllianceAchievementPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AllianceAchievementPopup : Base.Common.Popup<AllianceAchievementPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AllianceAchievementPopup; }
        }
    }
}
