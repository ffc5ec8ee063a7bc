/*
 * Backs one row of the contacts list. The row is set either from a plain user id or from a
 * favorite user entry that has an icon type and a comment. The stored user id is the target of the
 * row's actions: the note popup, the mail dialog, and the troop sending form for reinforcement,
 * robbery or intelligence orders. SetFake fills the row with placeholder values for use without
 * live data.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Forms.CommandCenter.Contacts
{
    public class ContactItemContext : SimpleContext, IFakeableContext, ISettableContext2<long>, ISettableContext2<FavoriteUser>
    {
        /// <summary>
        /// Target of every action on the row. Both Set overloads set it.
        /// </summary>
        private long _userId;

        public readonly UserNoteContext User = new UserNoteContext();
        public readonly DropDownContext SlideMenu = new DropDownContext();

        public readonly StringProperty Comment = new StringProperty();
        public readonly BoolProperty CommentExistance = new BoolProperty();
        public readonly BoolProperty IsFavoriteUser = new BoolProperty();
        public readonly IntProperty FavUserTypeId = new IntProperty();
        public readonly BoolProperty IsFriend = new BoolProperty();

        public void Set(UserReadContext user, long userId)
        {
            _userId = userId;
            User.Set(userId);
            // A plain contact clears the favorite and comment flags, but an earlier Comment text
            // and icon id stay set.
            IsFavoriteUser.Set(false);
            CommentExistance.Set( false );
            IsFriend.Set(user.KnownUsers.IsFriend(userId));
        }

        public void Set(UserReadContext user, FavoriteUser favoriteUser)
        {
            _userId = favoriteUser.UserId;

            // An unknown favorite type gives index -1. The row then keeps only the new id, and its
            // other properties stay as they were.
            int index = UsersHelper.GetFavoriteUserIconTypeId(favoriteUser.TypeId);

            if (index == -1)
                return;

            User.Set(favoriteUser.UserId);
            IsFavoriteUser.Set(true);
            FavUserTypeId.Set(index);
            // Any comment other than the empty string counts as present.
            CommentExistance.Set(favoriteUser.Comment != string.Empty);
            Comment.Set(favoriteUser.Comment);
            IsFriend.Set(user.KnownUsers.IsFriend(favoriteUser.UserId));
        }

        public void SetFake()
        {
            User.Set(-1);
            IsFavoriteUser.Set(true); // for space for comment text
            IsFriend.Set(true);
            CommentExistance.Set(true);
            Comment.Set("Message text!");
        }

        public void OpenNotePopup()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                // The favorites limit is checked with the id held by User. When that user cannot
                // be added, an alert with a single OK button is shown instead of the note popup.
                if (!user.KnownUsers.CanAddFavoriteUser(User.UserId))
                {
                    AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                    {
                        IsCancellable = true,
                        Buttons = DialogResult.Ok,
                        Message = Localizer.Instance.Localize("popup-knownUsers-limitExceeded")
                    });
                    // Returning inside the using block still disposes the read context.
                    return;
                }
            }

            // The popup opens only after the read context has been disposed.
            AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new Popups.ContactsNoteContext.State { UserId = _userId });
        }

        public void OpenTroopsSending(TroopsOrderId orderId)
        {
            var userNote = AppModel.UserNotes[_userId];
            // The form is opened inside the callback handed to CheckAndWarnNewbie, not directly
            // here.
            TroopsSendingHelper.CheckAndWarnNewbie(userNote, orderId, () =>
            {
                // The troops on offer are all of the current user's own troops, sent toward this
                // contact with the chosen order.
                AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
                {
                    FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = _userId },
                    Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
                    OrderId = orderId
                });
            });
        }

        /// <summary>
        /// The three order handlers differ only in the order they pass on.
        /// </summary>
        public void OnReinforcement()
        {
            OpenTroopsSending(TroopsOrderId.Reinforcement);
        }

        public void OnRobbery()
        {
            OpenTroopsSending(TroopsOrderId.Robbery);
        }

        public void OnIntelligence()
        {
            OpenTroopsSending(TroopsOrderId.Intelligence);
        }

        public void OpenDialogWithIndex()
        {
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = _userId});
        }
    }
}
