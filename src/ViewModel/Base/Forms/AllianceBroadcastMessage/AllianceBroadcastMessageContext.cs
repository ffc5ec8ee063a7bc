/*
 * Form context for writing alliance broadcast messages. It lists the user's own sent
 * alliance-global messages, shows the alliance note and computes how many messages the member's
 * rank may still send today. The state supplies a send allowance and the target rank ids; the
 * allowance is copied into _messagesAmount when the form is enabled. OnSend checks that allowance
 * and sends the trimmed text with SendAllianceMessageCmd. Only on success does it lower the
 * allowance and clear the input. Refresh reruns whenever the user's messages change.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.AllianceBroadcastMessage
{
    public class AllianceBroadcastMessageContext : FormContext<AllianceBroadcastMessageContext.State>
    {
        public class State
        {
            public int MessagesAmount;
            public List<int> RankIds;
        }

        public readonly ContextList<MessageListItem> Messages = new ContextList<MessageListItem>();

        public readonly StringProperty TextMessageToSend = new StringProperty();

        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();

        public readonly IntProperty AvailableMessageCount = new IntProperty();

        /// <summary>
        /// Local countdown of sends allowed while the form is open. OnEnabled resets it from
        /// CurrentState.MessagesAmount, and each successful send lowers it by one, separately from
        /// AvailableMessageCount.
        /// </summary>
        private int _messagesAmount = 0;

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
            _messagesAmount = CurrentState.MessagesAmount;
        }

        protected override void Refresh(UserReadContext user)
        {
            AllianceNote.Set(user, user.Alliance.Id, false);

            LoadMessages(user);

            var availableMessageCount = 0;
            var localMessage = user.Alliance.Message;

            // Only leaders and deputies get a count; any other rank leaves it at 0. If no message
            // is recorded, or the last send fell on a different date than the normalized current
            // time, the full daily limit applies. Otherwise the rank's sent count is subtracted: a
            // limit of 3 with 1 leader message sent today gives 2.
            switch(user.Alliance.CurrentMember.RankId)
            {
                case AllianceMemberRankId.Leader:
                    availableMessageCount = localMessage == null || localMessage.MessageSentDate.Date != user.Normalization.Time.Date ?
                        StaticData.Current.AllianceData.LeaderMessagesDailyLimit
                        : StaticData.Current.AllianceData.LeaderMessagesDailyLimit - localMessage.LeaderDailyMessagesSent;
                    break;
                case AllianceMemberRankId.Deputy:
                    availableMessageCount = localMessage == null || localMessage.MessageSentDate.Date != user.Normalization.Time.Date ?
                        StaticData.Current.AllianceData.DeputyMessagesDailyLimit
                        : StaticData.Current.AllianceData.DeputyMessagesDailyLimit - localMessage.DeputiesDailyMessagesSent;
                    break;
            }

            AvailableMessageCount.Set(availableMessageCount);
        }

        /// <summary>
        /// Keeps only alliance-global messages sent by the current user; it is protected so an
        /// override of LoadMessages can reuse the same filter.
        /// </summary>
        protected IEnumerable<Message> GetMessages(UserReadContext user)
        {
            return user.Messages.Repository.Messages.Where(m => m.Body.TypeId == MessageTypeId.AllianceGlobalMessage && m.Body.UserIdFrom == user.Id);
        }

        protected virtual void LoadMessages(UserReadContext user)
        {
            Messages.Set(GetMessages(user).Select(m => new MessageListItem(m, true, null, false)));
        }

        public void OnSend()
        {
            // Empty text does nothing. A zero allowance shows a message box and discards the typed
            // text without sending.
            if(string.IsNullOrEmpty(TextMessageToSend))
                return;

            if(_messagesAmount == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"), DialogResult.Ok);
                TextMessageToSend.Set(string.Empty);
                return;
            }

            // Rank ids from the state are cast to AllianceMemberRankId. The IfOk handler runs only
            // on success, so a failed send keeps both the text and the allowance.
            new SendAllianceMessageCmd(TextMessageToSend.Value.Trim(), CurrentState.RankIds.Cast<AllianceMemberRankId>().ToList())
                .IfOk(cmd =>
                {
                    _messagesAmount--;
                    TextMessageToSend.Set(string.Empty);
                })
                .Execute();
        }
    }
}
