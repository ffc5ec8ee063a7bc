/*
 * Builds the mail client's contact picker. Refresh fills ContactsList from the user's known users,
 * split into favourites and the rest, with blacklisted users left out, according to the dropdown
 * filter and the favourites checkbox. SearchFriends then narrows the list already shown by
 * matching names. An empty search instead marks the form dirty. The dropdown index, the checkbox
 * flag and the search box are the state these steps share.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter.Contacts;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.MailFriends
{
    public class MailFriendsContext : FormContext<MailFriendsContext.State>
    {
        public class State
        {
            /// <summary>
            /// Used only in Initialize to preselect the dropdown entry; its int value is taken as
            /// the dropdown index.
            /// </summary>
            public FriendsFilterType FilterType;
        }

        public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
        public readonly StringProperty SearchText = new StringProperty();
        public readonly StringProperty FavoriteUsersCount = new StringProperty();
        public readonly DropDownContext DropDownMenu = new DropDownContext();
        public readonly BoolProperty FavoritesFilterOn = new BoolProperty();

        public enum FriendsFilterType
        {
            All,
            Friends,
            Enemies
        }

        /// <summary>
        /// Refresh casts the dropdown index straight to ContactsFilter, so the order of these
        /// entries has to line up with that enum's values, as it does with FriendsFilterType.
        /// </summary>
        private static readonly string[] FilterListNames = {"forms-commandCenter-contactsFilterAll", "forms-commandCenter-contactsFilterFriends", "forms-commandCenter-contactsFilterEnemies"};

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-MailClient-mailSelectFriendTitle");
            DropDownMenu.Set(FilterListNames);

            if (CurrentState != null)
                DropDownMenu.SetIndex((int) CurrentState.FilterType);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The favourites-only checkbox is switched off each time Subscribe runs.
            FavoritesFilterOn.Set(false);
            Subscriber.Enable(h => DropDownMenu.OnItemSelected += h, h => DropDownMenu.OnItemSelected -= h);
            Subscriber.Enable(user.KnownUsers.OnContactsChanged);
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var filter = (KnownUserWrapperReadOnly.ContactsFilter) DropDownMenu.Index;

            IEnumerable<long> users;
            
            // With the checkbox on, no ordinary contacts are passed, so only favourites are
            // listed; otherwise favourites are dropped from this set so nobody is listed twice.
            if (FavoritesFilterOn)
                users = null;
            else
                users = user.KnownUsers.FilterContacts(filter).Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null && !user.Messages.BlackList.Contains(userId));
            
            var favUsers = user.KnownUsers.GetFavouriteUsers(filter).Where(favUser => !user.Messages.BlackList.Contains(favUser.UserId));
            // The counter ignores the dropdown filter and counts every non-blacklisted favourite,
            // so with 3 of them and a limit of 10 the label reads "3 / 10".
            var favUsersCount = user.KnownUsers.GetFavouriteUsers(KnownUserWrapperReadOnly.ContactsFilter.All).Count(favUser => !user.Messages.BlackList.Contains(favUser.UserId));

            FavoriteUsersCount.Set(favUsersCount + " / " + user.KnownUsers.FavoriteUsersCurrentLimit);
            ContactsList.Set(user, favUsers, users);

            // Every refresh empties the search box, since the list just built is not narrowed by
            // any search.
            SearchText.Set(string.Empty);
        }

        public void SearchFriends()
        {
            var fullString = SearchText.Value;
            if (string.IsNullOrEmpty(fullString))
            {
                MarkAsDirty();
                return;
            }
            // Matching ignores case and splits words on single spaces. A query word counts once
            // if any name word contains it; with fewer name words, each containing pair counts once.
            var subString = fullString.ToLower().Split(' ');
            var counter = 0;

            var newContactsList = new List<ContactItemContext>();
            foreach (var contact in ContactsList)
            {
                var stringToFind = contact.User.SectorName.Value.ToLower().Split(' ');

                // Example for this branch: query "red fox" against name "Red Fox Base" gives 3
                // name words, which is at least 2 query words; both words are found, counter 2
                // equals 2, and the contact stays.
                if (stringToFind.Length >= subString.Length)
                {
                    foreach (var word in subString)
                    {
                        if (stringToFind.Any(namePart => namePart.Contains(word)))
                            counter++;
                    }

                    if (counter == subString.Length)
                        newContactsList.Add(contact);
                }
                else
                {
                    // Here the count is of name words instead: query "ab cd ef" against name "abc"
                    // counts 1 for "ab" and 0 for the others, which equals the single name word,
                    // so the contact stays.
                    foreach (var word in subString)
                    {
                        counter += stringToFind.Count(namePart => namePart.Contains(word));
                    }

                    if (counter == stringToFind.Length)
                        newContactsList.Add(contact);
                }
                // The counter is shared across contacts, so it must be reset before the next one
                // is checked.
                counter = 0;
            }

            // The shown list is replaced, so a second search looks only inside the first one's
            // results until Refresh rebuilds the list.
            ContactsList.Set(newContactsList);

            if (ContactsList.Count == 0)
                AppViewModel.Popups.Open(PopupType.RequestReturnNothingPopup, new RequestReturnNothingPopupContext.State());
        }

        public void OnCheckBoxClick()
        {
            // Refresh reads this flag to decide whether ordinary contacts are passed at all.
            FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
            MarkAsDirty();
        }
    }
}
