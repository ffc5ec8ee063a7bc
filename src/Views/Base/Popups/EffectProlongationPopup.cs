/*
 * Popup view typed on ProlongationPopupContext; its only member reports
 * PopupType.EffectProlongationPopup as its type.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
    public class EffectProlongationPopup : Popup<ProlongationPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.EffectProlongationPopup; }
        }
    }
}
