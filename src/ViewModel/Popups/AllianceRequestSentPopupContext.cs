/*
 * Popup that displays a message supplied in its State. Set copies that text into the bound Message
 * property once, and ClosePopup calls Close(false).
 */
using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Popups
{
    public class AllianceRequestSentPopupContext : PopupContext<AllianceRequestSentPopupContext.State>
    {
        public class State
        {
            public string Message;
        }

        public readonly StringProperty Message = new StringProperty();

        protected override void Set()
        {
            Message.Set(CurrentState.Message);
        }

        public void ClosePopup()
        {
            Close(false);
        }
    }
}
