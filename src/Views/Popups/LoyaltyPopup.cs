/*
 * Declares the loyalty popup as a modal popup bound to LoyaltyPopupContext, and reports
 * PopupType.LoyaltyPopup as its type.
 */
using UnityEngine;
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;

namespace Assets.Views.Popups
{
    public class LoyaltyPopup : ModalPopup<LoyaltyPopupContext>
    {        
        public override PopupType Type { get { return PopupType.LoyaltyPopup; } }
    }
}
