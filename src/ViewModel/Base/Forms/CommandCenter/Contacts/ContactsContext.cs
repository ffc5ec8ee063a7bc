/*
 * Drives the command center contacts list. A drop-down picks all, friend or enemy contacts, and a
 * checkbox switches to showing favourites only. Changing either one marks the context dirty.
 * Refresh then rebuilds ContactsList from the filtered non-favourite ids plus the favourite users,
 * and sets IsEmpty from the resulting count. The drop-down handler is attached on enable and
 * detached on disable, while model change events are enabled in Subscribe.
 */
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Contacts
{
	public class ContactsContext : RefreshableContext
	{
		public readonly Collection<ContactItemContext> ContactsList = new Collection<ContactItemContext>();
		public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly DropDownContext DropDownMenu = new DropDownContext();
		public readonly BoolProperty FavoritesFilterOn = new BoolProperty();

        /// <summary>
        /// Localization keys for the drop-down entries; Refresh casts the selected index to
        /// ContactsFilter, so this order has to match that enum.
        /// </summary>
        private static readonly string[] FilterListNames = new string[]
            {
                "forms-commandCenter-contactsFilterAll",
                "forms-commandCenter-contactsFilterFriends",
                "forms-commandCenter-contactsFilterEnemies"
            };

		protected override void Initialize(UserReadContext user)
		{
			DropDownMenu.Set(FilterListNames, 0, true, true);
		}

		protected override void OnEnabled()
		{
			// Attaching here and detaching in OnDisabled keeps a single MarkAsDirty handler per
			// enabled period.
			DropDownMenu.OnItemSelected += MarkAsDirty;
		}

		protected override void OnDisabled()
		{
			DropDownMenu.OnItemSelected -= MarkAsDirty;
		}

		protected override void Subscribe(UserReadContext user)
		{
            // Each subscription starts with the favourites-only checkbox turned off.
            FavoritesFilterOn.Set(false);
			Subscriber.Enable(user.KnownUsers.OnContactsChanged);
            Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
            KnownUserWrapperReadOnly.ContactsFilter filterType = (KnownUserWrapperReadOnly.ContactsFilter)DropDownMenu.Index;

			// Favourites are removed from the regular ids so nobody is listed twice; with the
			// checkbox on, null is passed instead of ids, so only favourites are supplied.
			var userIds = FavoritesFilterOn.Value ? null : user.KnownUsers.FilterContacts(filterType).Where(userId => user.KnownUsers.GetFavoriteUser(userId) == null);
			var favouriteUsers = user.KnownUsers.GetFavouriteUsers(filterType);

			ContactsList.Set(user, userIds, favouriteUsers);
			// IsEmpty follows the rebuilt list, so it is true when both regular contacts and
			// favourites produce no items.
			IsEmpty.Set(ContactsList.Count == 0);
		}

		public void OnCheckBoxClick()
		{
			FavoritesFilterOn.Set(!FavoritesFilterOn.Value);
            MarkAsDirty();
		}
	}
}
