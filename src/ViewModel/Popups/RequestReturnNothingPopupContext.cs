/*
 * A popup with an empty state that shows nothing and can only be closed.
 */
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Popups
{
    public class RequestReturnNothingPopupContext :  PopupContext<RequestReturnNothingPopupContext.State>
    {
        public class State
        {
        }

        protected override void Set()
        {
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
