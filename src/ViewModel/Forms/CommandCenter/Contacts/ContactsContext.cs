/*
 * Builds the contacts list from the user's known users. A drop-down picks all, friends or enemies,
 * and a checkbox limits the list to favorites. Refresh passes plain contacts and favorites to the
 * list, and the resulting count sets the empty flag.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Forms.CommandCenter.Contacts
{
    public class ContactsContext : RefreshableContext
    {
        public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();

        public readonly DropDownContext DropDownMenu = new DropDownContext();
        public readonly BoolProperty FavoritesFilterOn = new BoolProperty();

        /// <summary>
        /// Order matters: Refresh casts the selected index straight to ContactsFilter, so each
        /// position must match that enum's value.
        /// </summary>
        static readonly string[] FilterListNames = 
        { 
            "forms-commandCenter-contactsFilterAll", 
            "forms-commandCenter-contactsFilterFriends",
            "forms-commandCenter-contactsFilterEnemies"
        };

        protected override void Initialize(UserReadContext user)
        {
            DropDownMenu.Set(FilterListNames);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Each subscribe starts with the favorites filter off.
            FavoritesFilterOn.Set(false);
            Subscriber.Enable(h => DropDownMenu.OnItemSelected += h, h => DropDownMenu.OnItemSelected -= h);
            Subscriber.Enable(user.KnownUsers.OnContactsChanged);
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var state = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;

            IEnumerable<long> contacts = 
                FavoritesFilterOn ? null : user.KnownUsers.FilterContacts(state).Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null);

            // Favorites are always passed, under the same drop-down filter.
            IEnumerable<FavoriteUser> favoriteUsers = user.KnownUsers.GetFavouriteUsers(state);

            ContactsList.Set(user, contacts, favoriteUsers);
            IsEmpty.Set(ContactsList.Count == 0);

        }

        protected override void RefreshFake()
        {
            ContactsList.SetFake(10);
        }

        public void OnCheckBoxClick()
        {
            FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
            // Marking the context as dirty makes the list rebuild with the toggled filter.
            MarkAsDirty();
        }
    }
}
