/*
 * Popup view for LevelUpContext, typed PopupType.LevelUpPopup, which overrides IsModal so that it
 * always returns true.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.Views.Popups
{
    public class LevelUpPopup : Base.Common.Popup<LevelUpContext>
    {
        public override PopupType Type
        {
            get { return PopupType.LevelUpPopup; }
        }

        public override bool IsModal
        {
            get { return true; }
        }
    }
}
