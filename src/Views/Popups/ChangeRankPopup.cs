/*
 * Popup view for ChangeRankContext, identified as PopupType.ChangeRankPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class ChangeRankPopup : Base.Common.Popup<ChangeRankContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChangeRankPopup; }
        }
    }
}
