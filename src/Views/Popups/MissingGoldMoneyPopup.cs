/*
 * Popup view for MissingGoldMoneyContext; its Type property reports
 * PopupType.MissingGoldMoneyPopup.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.Views.Popups
{
    public class MissingGoldMoneyPopup : Base.Common.Popup<MissingGoldMoneyContext>
    {
        public override PopupType Type
        {
            get { return PopupType.MissingGoldMoneyPopup; }
        }
    }
}
