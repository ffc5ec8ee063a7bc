/*
 * A popup bound to ChangeDragonNamePopupContext. Its only addition reports the popup type as
 * ChangeDragonNamePopup; all other behavior comes from the generic Popup base.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Stormfall.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.MainScene;

namespace Assets.Views.Stormfall.Popups
{
    public class ChangeDragonNamePopup : Popup<ChangeDragonNamePopupContext>
    {
        #region Implementation of IBaseView

        public override PopupType Type
        {
            get { return PopupType.ChangeDragonNamePopup; }
		}
        #endregion
    }
}
