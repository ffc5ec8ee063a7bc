#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.SelectAvatar;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Forms.MailBlackList;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Popups;
using Assets.Views.Base.Popups;
using Assets.Views.Common;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The social jobs as a user taps through them in the running program, against the stand-in's
    /// other users, alliance, mail, chat and ratings.
    /// </summary>
    [Collection("Start")]
    public class SocialTests
    {
        // The stand-in's other users (ServerData.json)
        private const long Ironhold = 3;
        private const long Redfield = 4;

        private readonly StartFixture _start;

        public SocialTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// J17: the own profile shows the user; a taken name is refused with other names to pick
        /// and keeps the rename item, a free one spends it; another user's profile loads that
        /// user's note; choosing the avatar already worn sends nothing, another is worn, and its
        /// command brings the contact note made on the other user to the stand-in.
        /// </summary>
        [Fact]
        public void ProfileRenameAvatarAndContactNote()
        {
            string name = null, ownName = null;
            int items = 0;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                {
                    ownName = user.Sector.Name;
                    items = user.BlackMarket.GetItemsCount((int)BlackMarketItemId.ItemRenameSector);
                }
                AppViewModel.Forms.OpenSync(FormType.UserInfoForm, new UserInfoContext.State { UserId = AppModel.UserId });
                var profile = Form<UserInfoContext>();
                name = profile.Name.Value;
                profile.OnChangeName();
            });
            Assert.Equal(ownName, name);

            ChangeNameContext rename = null;
            Until(() => (rename = Form<ChangeNameFormContext>()?.ChangeName) != null, "the rename form");
            _start.OnMainThread(() =>
            {
                rename.NewName.Set("Northgate");
                rename.OnUseItem();
            });
            Until(() => rename.IsAlreadyUsed.Value && !rename.ChangingInProgress.Value, "the taken name");
            Assert.Contains("Northgate1", rename.AvailableVariants.Value);
            _start.OnMainThread(() => Assert.Equal(items, ItemCount(BlackMarketItemId.ItemRenameSector)));

            string newName = "Rename" + DateTime.UtcNow.Ticks % 100000;
            _start.OnMainThread(() =>
            {
                rename.NewName.Set(newName);
                rename.OnUseItem();
            });
            Until(() => AppViewModel.Forms.CurrentForm == null, "the rename to finish");
            _start.OnMainThread(() =>
            {
                Assert.Equal(items - 1, ItemCount(BlackMarketItemId.ItemRenameSector));
                AppViewModel.Alerts.CloseAllPopups();
            });
            Assert.Equal(newName, _start.Server.Methods.UserGameData.Sector.Name);

            // Another user's card, in the mail's list of dialogs: the profile and a contact note
            var card = OpenDialogs().First(d => d.UserNote.UserId == Redfield).UserNote;
            _start.OnMainThread(card.OnAvatarClick);
            Until(() => Form<UserInfoContext>()?.Name.Value == "Redfield", "the other user's profile");
            _start.OnMainThread(card.OnNoteAddClick);
            ContactsNoteContext note = null;
            Until(() => (note = Popup<ContactsNotePopup, ContactsNoteContext>()) != null, "the contact note");
            _start.OnMainThread(() =>
            {
                note.Comment.Set("  trades titanite ");
                note.OnSubmit();
                AppViewModel.Forms.CloseSync();
            });

            // The avatar: the one worn is refused at once, another is worn (its command carries
            // the contact note)
            SelectAvatarContext avatars = null;
            string worn = _start.Server.Methods.UserGameData.Sector.Avatar;
            _start.OnMainThread(() => AppViewModel.Forms.OpenSync(FormType.SelectAvatarForm));
            Until(() => (avatars = Form<SelectAvatarFormContext>()?.Context) != null && avatars.Avatars.Count > 0, "the avatars");
            _start.OnMainThread(() =>
            {
                avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() == worn).OnClick();
                avatars.OnUseItem();
            });
            Until(() => Popup<AlertPopup, AlertPopupContext>() != null, "the already-worn message");
            var other = avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() != worn).SpriteIndex.Value.ToString();
            _start.OnMainThread(() =>
            {
                Assert.Equal(worn, _start.Server.Methods.UserGameData.Sector.Avatar);
                AppViewModel.Alerts.CloseAllPopups();
                avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() == other).OnClick();
                avatars.OnUseItem();
            });
            Until(() => _start.Server.Methods.UserGameData.Sector.Avatar == other && AppViewModel.Forms.CurrentForm == null, "the new avatar");
            var favorite = _start.Server.Methods.UserGameData.KnownUsersData.FavoriteUsers.Single(f => f.UserId == Redfield);
            Assert.Equal("trades titanite", favorite.Comment);
            Close();
        }

        /// <summary>
        /// J20: in a dialog of the mail, a message of spaces is not sent and a real one reaches the
        /// stand-in's mail of the user; blacklisting the other user takes the dialog off the list,
        /// and taking the user off the blacklist brings it back.
        /// </summary>
        [Fact]
        public void MailDialogMessageAndBlackList()
        {
            var dialog = OpenDialogs().First(d => d.UserNote.UserId == Ironhold);
            MailDialogContext chat = null;
            _start.OnMainThread(dialog.OpenDialogWithIndex);
            Until(() => (chat = Form<MailDialogContext>()) != null && chat.TargetUser.UserId == Ironhold, "the dialog");
            var mail = _start.Server.Methods.UserGameData.MessageData.Messages;
            int sent = mail.Count;
            int shown = chat.DialogMessages.Count;
            _start.OnMainThread(() =>
            {
                chat.TextMessageToSend.Set("   ");
                chat.SendMessegeToTargetUser();
            });
            _start.OnMainThread(() =>
            {
                Assert.Equal(sent, mail.Count);
                chat.TextMessageToSend.Set("Count me in");
                chat.SendMessegeToTargetUser();
            });
            Until(() => chat.DialogMessages.Count == shown + 1, "the message in the dialog");
            Assert.Equal("Count me in", mail.Last().Body.Text);
            Assert.Equal(Ironhold, mail.Last().Body.UserIdTo);

            _start.OnMainThread(chat.AddTargetUserToBlackList);
            Until(() => Popup<AlertPopup, AlertPopupContext>() != null, "the blacklist question");
            _start.OnMainThread(() => Popup<AlertPopup, AlertPopupContext>().FirstButtonClickCallback());
            Until(() => Form<MailDialogContext>() == null, "the dialog to close");
            Assert.Contains(Ironhold, _start.Server.Methods.UserGameData.MessageData.BlackList);
            Assert.DoesNotContain(OpenDialogs(), d => d.UserNote.UserId == Ironhold);

            BlackListItemContext blocked = null;
            _start.OnMainThread(() => Form<MailContext>().ShowBlackList());
            Until(() => (blocked = Form<MailBlackListContext>()?.BlackList.FirstOrDefault(b => b.UserNote.UserId == Ironhold)) != null, "the blacklist");
            _start.OnMainThread(blocked.RemoveFromBlackList);
            Until(() => !_start.Server.Methods.UserGameData.MessageData.BlackList.Contains(Ironhold), "the user off the blacklist");
            Close();
        }

        /// <summary>
        /// Opens the mail on its dialogs and returns the dialogs listed.
        /// </summary>
        private DialogsListItem[] OpenDialogs()
        {
            DialogsListItem[] dialogs = null;
            // As the bottom menu opens the mail (on the reports), then the tab of the dialogs
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.OpenSync(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
                Form<MailContext>().TabIndex.Set((int)MailContext.Tabs.Mail);
            });
            Until(() => (dialogs = Form<MailContext>().Dialogs.Dialogs.ToArray()).Length > 0, "the mail's dialogs");
            return dialogs;
        }

        private int ItemCount(BlackMarketItemId id)
        {
            using (var user = AppModel.ReadUser())
                return user.BlackMarket.GetItemsCount((int)id);
        }

        /// <summary>
        /// The context of the form on top, or null.
        /// </summary>
        private static T Form<T>() where T : class, Assets.ViewModel.Common.Contextes.Core.IContext, new()
        {
            var form = AppViewModel.Forms.CurrentForm as BaseView<T>;
            return form == null ? null : form.Context;
        }

        /// <summary>
        /// The context of the popup of that view that is open, or null.
        /// </summary>
        private static T Popup<TView, T>() where TView : BaseView<T> where T : class, Assets.ViewModel.Common.Contextes.Core.IContext, new()
        {
            var popup = UnityEngine.Object.FindObjectOfType<TView>();
            return popup == null || !((Assets.ViewModel.Base.Common.Navigation.IPopupState)popup).IsOpened ? null : popup.Context;
        }

        /// <summary>
        /// Polls the condition in the player's frames until it holds (10 seconds at most).
        /// </summary>
        private void Until(Func<bool> condition, string what)
        {
            var done = false;
            for (var i = 0; i < 200 && !done; i++)
            {
                _start.OnMainThread(() => done = condition());
                if (!done)
                    Thread.Sleep(50);
            }
            Assert.True(done, "waited in vain for " + what);
        }

        /// <summary>
        /// Leaves the main scene as the tests found it: no form or popup open.
        /// </summary>
        private void Close()
        {
            _start.OnMainThread(() =>
            {
                AppViewModel.Alerts.CloseAllPopups();
                AppViewModel.Popups.CloseAllPopups();
                AppViewModel.Forms.CloseSync();
            });
        }
    }
}
#endif
