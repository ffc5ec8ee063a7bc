/*
 * Builds the form for sending an alliance-wide broadcast and for listing the broadcasts the
 * current user has already sent. When the form is enabled, the remaining send quota is copied from
 * the state into a local counter. Refresh reloads the alliance note and rebuilds the list from the
 * user's messages, and the form subscribes to the user's message-changed event. OnSend checks the
 * text and the local counter first. It then sends the trimmed text together with the rank ids
 * taken from the state, and on success it lowers the counter and clears the input.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;

namespace Assets.ViewModel.Forms.AllianceBroadcastMessage
{
    public class AllianceBroadcastMessageContext : FormContext<AllianceBroadcastMessageContext.State>
    {
        public class State
        {
            /// <summary>
            /// Number of broadcasts the caller says the user may still send; it is only read in
            /// OnEnabled.
            /// </summary>
            public int MessagesAmount;
            /// <summary>
            /// Ranks that will receive the broadcast; it is passed unchanged to the send command.
            /// </summary>
            public List<AllianceMemberRankId> RankIds; 
        }

        public readonly Collection<MessageListItem> Messages = new Collection<MessageListItem>();
        public readonly StringProperty TextMessageToSend = new StringProperty();
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();

        /// <summary>
        /// Local quota counter, so the form can block sends without asking for fresh state after
        /// each one.
        /// </summary>
        private int _messagesAmount;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceBroadcastMessage-formTitle")); 
        }

        protected override void Subscribe(UserReadContext user)
        {
             Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void OnEnabled()
        {
            // The counter is reset from the state every time the form is enabled, so decrements
            // from an earlier opening are not carried over.
            _messagesAmount = CurrentState.MessagesAmount;
        }

        protected override void Refresh(UserReadContext user)
        {
            AllianceNote.Set(user, user.Alliance.Id, false);
            FillDialogMessages(user);
        }

        private void FillDialogMessages(UserReadContext user)
        {
            // Keeps only global alliance messages whose sender is the current user; broadcasts
            // from other members are left out of the list.
            var messages = user.Messages.Messages.Where(m => m.Body.TypeId == MessageTypeId.AllianceGlobalMessage && m.Body.UserIdFrom == user.Id).ToList();

            Messages.Set(messages,
                         m => new MessageListItem(m, true));
        }

        public void OnSend()
        {
            if (string.IsNullOrEmpty(TextMessageToSend))
                return;

            // With the counter at zero, a message box is shown and the text is cleared without
            // sending. For example, a state of 2 allows two successful sends, and the third
            // attempt shows the box.
            if (_messagesAmount == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"), Popups.DialogResult.Ok, true);
                TextMessageToSend.Set(string.Empty);
                return;
            }
            
            new SendAllianceMessageCmd(TextMessageToSend.Value.Trim(), CurrentState.RankIds).
            IfOk(cmd =>
            {
                // The counter is lowered only in the success callback, so a failed send does not
                // use up quota.
                _messagesAmount--;
                TextMessageToSend.Set(string.Empty);
            }).Execute();
        }
    }
}
