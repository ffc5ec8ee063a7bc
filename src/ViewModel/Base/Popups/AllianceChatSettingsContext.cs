/*
 * Edits or creates one alliance chat room. Set reads the room from the user's alliance chat data,
 * or uses the per-room defaults when the room is absent, and fills the title, name and rank
 * checkboxes. OnCreateClick and OnSaveClick share one path: it rejects profane or clashing names,
 * then sends SetAllianceChatRoomCmd with the checked ranks plus Leader. OnDeleteClick sends
 * RemoveAllianceChatRoomCmd. Both commands close the popup once finished, and ClosePopup then
 * reports the room back through State.OnClose.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay.Chat;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceChatSettingsContext : PopupContext<AllianceChatSettingsContext.State>
    {
        public readonly StringProperty Title = new StringProperty();

        public readonly StringProperty ChatName = new StringProperty();

        public readonly Collection<RankListItemContext> Ranks = new Collection<RankListItemContext>();

        public readonly BoolProperty IsNewChat = new BoolProperty();
        public readonly BoolProperty IsCancellable = new BoolProperty(true);

        /// <summary>
        /// Default checked rank ids keyed by room number, used only when the room has no saved data
        /// yet; room 0 gets the longer list.
        /// </summary>
        readonly Dictionary<int, List<int>> _defaultRanks = new Dictionary<int, List<int>>
        {
            { 0, new List<int> { 20, 30, 40, 45, 50, 55, 60, 70, 80 } },
            { 1, new List<int> { 20, 30 } }
        };

        public AllianceChatSettingsContext()
        {
        }

        protected override void Set()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Stays null when the rooms map is missing or lacks this room, and a null room
                // makes the popup act as "create".
                AllianceChatRoomData chatRoom = null;
                if (user.Alliance.Chat.Rooms != null)
                {
                    user.Alliance.Chat.Rooms.TryGetValue((int)CurrentState.Room, out chatRoom);
                }
                IsNewChat.Set(chatRoom == null);
                Title.SetLocalizedValue(IsNewChat.Value
                    ? "popup-chatSettings-createChatTitle"
                    : "popup-chatSettings-changeChatTitle");
                // The name comes from the saved room; for a new room, room 0 gets the default
                // main-chat name and any other room gets the default trusted-chat name.
                ChatName.Set(chatRoom != null ? chatRoom.Name : (CurrentState.Room != 0 ? Model.Common.Localization.Localizer.Instance.Localize("popup-chatSettings-defaultTrustedChatName") : Model.Common.Localization.Localizer.Instance.Localize("popup-chatSettings-defaultMainChatName")));

                var allianceMemberRankIdList = new List<RankListItemContext>();

                // Leader and Invited get no checkbox; Leader is added back on submit, so it can
                // never be unchecked.
                foreach (AllianceMemberRankId allianceMemberRankId in System.Enum.GetValues(typeof(AllianceMemberRankId)))
                {
                    if (allianceMemberRankId == AllianceMemberRankId.Leader || allianceMemberRankId == AllianceMemberRankId.Invited)
                    {
                        continue;
                    }

                    // The checked state follows the saved room's AllowedRanks, or the default list
                    // for this room number when the room is new.
                    var rank = new RankListItemContext()
                        .Set(allianceMemberRankId, chatRoom != null
                                ? chatRoom.AllowedRanks.Contains((int)allianceMemberRankId)
                                : _defaultRanks[(int)CurrentState.Room].Contains((int)allianceMemberRankId), null);
                    allianceMemberRankIdList.Add(rank);
                }
                Ranks.Set(allianceMemberRankIdList);
            }
        }

        public override void ClosePopup()
        {
            base.ClosePopup();
            // Runs after the base close, so the caller learns which room was involved even when
            // the popup is dismissed without any command.
            if (CurrentState.OnClose != null)
            {
                CurrentState.OnClose(CurrentState.Room);
            }
        }

        /// <summary>
        /// Profanity is checked first, then name clashes; either failure shows a message box and
        /// leaves the popup open with nothing sent.
        /// </summary>
        public void OnCreateClick()
        {
            if (!ProfanityManager.CheckChatName(ChatName))
            {
                AppViewModel.Dialogs.OpenMessageBox(Model.Common.Localization.Localizer.Instance.Localize("popup-allianceChatSettings-badWords"), DialogResult.Ok, true);
                return;
            }

            if (IsNameExists(ChatName, CurrentState.Room))
            {
                AppViewModel.Dialogs.OpenMessageBox(Model.Common.Localization.Localizer.Instance.Localize("popup-allianceChatSettings-nameAlreadyExists"), DialogResult.Ok, true);
                return;
            }

            List<AllianceMemberRankId> ranks = Ranks.Where(context => context.IsSelected).Select(context => context.Rank).ToList();
            // Leader is always granted access, whatever the checkboxes say.
            ranks.Add(AllianceMemberRankId.Leader);

            var setRoomRequest = new SetAllianceChatRoomCmd(CurrentState.Room, ChatName, ranks);
            // The close waits for the command to finish, so ClosePopup and OnClose run after the
            // reply, not at the click.
            setRoomRequest.IfFinished(cmd => ClosePopup()).Execute();
        }

        public void OnSaveClick()
        {
            // Saving an existing room goes through the same checks and the same
            // SetAllianceChatRoomCmd as creating one.
            OnCreateClick();
        }

        public void OnDeleteClick()
        {
            var removeRoomRequest = new RemoveAllianceChatRoomCmd(CurrentState.Room);
            removeRoomRequest.IfFinished(cmd => ClosePopup()).Execute();
        }

        /// <summary>
        /// Returns true when the name equals a localized built-in chat tab name or the name of
        /// another saved room; a null name counts as free.
        /// </summary>
        private static bool IsNameExists(string name, AllianceChatRoomId room)
        {
            if (name == null)
            {
                return false;
            }

            if (name.Equals(Model.Common.Localization.Localizer.Instance.Localize("forms-chat-alliance-main"))
                || name.Equals(Model.Common.Localization.Localizer.Instance.Localize("forms-chatForm-globalTabName"))
                || name.Equals(Model.Common.Localization.Localizer.Instance.Localize("forms-chatForm-regionalTabName"))
                || name.Equals(Model.Common.Localization.Localizer.Instance.Localize("forms-chatForm-allianceTabName")))
                {
                    return true;
                }

            using (var user = AppModel.ReadUserOrUseCurrent())
            {

                if (user.Alliance.Chat.Rooms != null)
                {
                    foreach (var pair in user.Alliance.Chat.Rooms)
                    {
                        // The edited room's own key is skipped, so re-saving an unchanged name
                        // passes; the comparison is exact and case-sensitive, so "Officers" and
                        // "officers" don't clash.
                        if (pair.Value != null && pair.Key != (int)room && pair.Value.Name.Equals(name))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public class State
        {
            /// <summary>
            /// The room being edited or created; its int value keys both the saved rooms map and
            /// the default rank table.
            /// </summary>
            public AllianceChatRoomId Room;
            public System.Action<AllianceChatRoomId> OnClose;
        }
    }
}
