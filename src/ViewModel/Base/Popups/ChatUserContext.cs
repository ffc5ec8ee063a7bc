/*
 * Backs the popup shown for a chat user, loading that user's note, sector name and answer button
 * from the State. It offers message, go-to-map and alliance chat ban actions. The ban button shows
 * only for an alliance chat room when the viewer has ChatModerator permission and the moderation
 * feature is on. Refresh reloads the note until it is available and rebuilds the ban text from the
 * room's banned members. Ban and unban commands mark the context dirty when they finish.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Gameplay.Chat;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class ChatUserContext : PopupContextRefreshable<ChatUserContext.State>
    {
        public readonly UserNoteContext UserNoteContext = new UserNoteContext();
        public readonly BoolProperty IsNoteLoaded = new BoolProperty();
        public readonly StringProperty BanButtonText = new StringProperty();
        public readonly BoolProperty ShowBanButton = new BoolProperty();
        public readonly StringProperty BanText = new StringProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly BoolProperty ShowAnswerButton = new BoolProperty();
        public readonly BoolProperty IsCancellable = new BoolProperty(true);

        /// <summary>
        /// Ban length sent by OnBanClick and shown in the default ban button text.
        /// </summary>
        public TimeSpan DefaultBanTime = TimeSpan.FromHours(1);

        public class State
        {
            public long UserId;
            public String SectorName;
            public bool ShowAnswerButton;
            public Action OnAnswer;
            public AllianceChatRoomId? AllianceChatRoomId; 
        }

        public ChatUserContext() {}

        protected override void Set()
        {
            base.Set();
            // A non-positive id is rejected before any note lookup.
            if (CurrentState.UserId <= 0)
                throw new ArgumentException("Invalid userId or userSegment");

            // The note may still be null here; Refresh retries the lookup while IsNoteLoaded is
            // false.
            SetUserNote(AppModel.UserNotes[CurrentState.UserId]);

            if (UserNoteContext.SectorName != null)
                UserNoteContext.SectorName.Set(CurrentState.SectorName);

            ShowAnswerButton.Set(CurrentState.ShowAnswerButton);
        }


        protected override void Subscribe(UserReadContext user)
        {
            // UserNotesChanged is subscribed so a note missing in Set can be picked up in a later
            // Refresh.
            Subscriber.Enable(AppModel.UserNotes.UserNotesChanged);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState.UserId > 0 && !IsNoteLoaded.Value)
                SetUserNote(AppModel.UserNotes[CurrentState.UserId]);
            ShowBanButton.Set(CurrentState.AllianceChatRoomId != null && IsEnoughPermissions(user) && AppModel.Settings.Features.AllianceChatModerationEnabled);
            if (ShowBanButton)
                SetBanButtonText(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Only the ban text is rebuilt here, and only while the button is visible as the last
            // Refresh decided.
            if (ShowBanButton)
                SetBanButtonText(user);
        }

        public void OnCloseClick()
        {
            CloseAlert();
        }

        public void OnAnswerClick()
        {
            CloseAlert();
            if (CurrentState.OnAnswer != null)
                CurrentState.OnAnswer();
        }

        public void OnWriteMessageClick()
        {
            CloseAlert();
            AppViewModel.Forms.Open(FormType.MailDialog, new MailDialogContext.State
            {
                UserId = CurrentState.UserId
            });
        }

        public void OnGotoSectorClick()
        {
            var userNote = AppModel.UserNotes[CurrentState.UserId];
            // Nothing happens without a note or map position; otherwise a Yes answer closes this
            // popup and the current form, then opens the map at that position.
            if (userNote == null || userNote.MapPos == null)
                return;

			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-avatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true,
				result =>
				{
					if (result!=DialogResult.Yes)
						return;

					CloseAlert();
					AppViewModel.Forms.Close();

					AppViewModel.MainScene.OpenMap(userNote.MapPos);

				}, null, null, false, ButtonColor.Red);
        }

        public void OnBanClick()
        {
            if (CurrentState.AllianceChatRoomId == null)
                return;

            // IsBanned comes from the last SetBanButtonText, so the click toggles: an active ban
            // is lifted, otherwise a DefaultBanTime ban is sent.
            if (IsBanned)
            {
                var cmdUnban = new AllianceChatUnbanUserCmd(CurrentState.UserId, CurrentState.AllianceChatRoomId.Value);
                cmdUnban.IfFinished(cmd => MarkAsDirty()).Execute();
            }
            else
            {
                var cmdBan = new AllianceChatBanUserCmd(CurrentState.UserId, CurrentState.AllianceChatRoomId.Value, DefaultBanTime);
                cmdBan.IfFinished(cmd => MarkAsDirty()).Execute();
            }
        }

        private void CloseAlert()
        {
            Close(false);
        }

        private void SetBanButtonText(UserReadContext user)
        {
            // Without room data, the default ban text is shown and IsBanned keeps its previous
            // value.
            if (user.Alliance.Chat.Rooms == null)
            {
                SetDefaultBanInfo();
                return;
            }

            AllianceChatRoomData chatRoom;
            // The room id is cast to int to key Rooms; a missing room leaves chatRoom null, which
            // counts as not banned.
            user.Alliance.Chat.Rooms.TryGetValue((int)CurrentState.AllianceChatRoomId.Value, out chatRoom);
            
            AllianceChatBannedMember bannedMember = null;
            var oldBanned = IsBanned.Value;
            // Banned requires a room, a banned-member entry for this user and an end time after
            // server now, so an expired entry reads as not banned.
            IsBanned.Set(chatRoom != null && chatRoom.BannedMembers != null && chatRoom.BannedMembers.TryGetValue(CurrentState.UserId, out bannedMember) && (bannedMember.BannedUntil > AppModel.ServerTime.UtcNow));
            if (IsBanned)
            {
                var banTimer = bannedMember.BannedUntil - AppModel.ServerTime.UtcNow;
                var strTimer = FormatHelper.GetDateTimeString(banTimer, DateFormatModes.Full, false, true, false, false);
                // No-break spaces keep the timer text from wrapping across lines.
                strTimer = strTimer.Replace(" ", "\u00A0");
                BanButtonText.SetLocalizedValue("popup-chatUser-unban");
                BanText.Set($"{Localizer.Instance.Localize("popup-chatUser-unbanTimer")} {strTimer}");
            }
            else
                SetDefaultBanInfo();

            // Only a change in ban state, such as after a command or when the timer runs out,
            // triggers MarkAsDirtyAndResubscribe; an unchanged state adds no extra refresh.
            if (oldBanned != IsBanned.Value)
                MarkAsDirtyAndResubscribe();
        }

        private void SetDefaultBanInfo()
        {
            BanButtonText.SetLocalizedValue("popup-chatUser-ban", FormatHelper.GetDateTimeString(DefaultBanTime, DateFormatModes.Full, false, true, false, false));
            BanText.Set(string.Empty);
        }

        private bool IsEnoughPermissions(UserReadContext user)
        {
            // Requires membership, a known rank, and that rank holding ChatModerator in the
            // alliance permissions.
            return user.Alliance.UserInAlliance && user.Alliance.UserRankId != null &&
                   user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value,
                       AlliancePermissionType.ChatModerator);
        }

        private void SetUserNote(UserNote note)
        {
            // IsNoteLoaded becomes true only for a non-null note, which stops Refresh from looking
            // it up again.
            IsNoteLoaded.Set(note != null);

            if (note == null)
                return;

            UserNoteContext.Set(note.Id);
        }
    }
}
