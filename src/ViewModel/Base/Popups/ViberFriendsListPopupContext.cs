/*
 * Popup listing Viber friends who have no game profile yet, sorted by name, with a text search.
 * Refresh rebuilds the private full list from the Viber notes, giving each row OnSuccessInvite as
 * its callback. It then sorts the list and publishes it to Friends. OnSearch publishes a filtered
 * view of that list, and a successful invite clears the search and marks the popup dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups.ViberFriendsListPopup;
using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Popups
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class ViberFriendsListPopupContext : PopupContextRefreshable
    {
        /// <summary>
        /// Full sorted list kept apart from the bound Friends collection, so searching filters
        /// without rebuilding rows.
        /// </summary>
        private readonly List<ViberFriendsListItem> _friends = new List<ViberFriendsListItem>();

        public readonly Collection<ViberFriendsListItem> Friends = new Collection<ViberFriendsListItem>();
        public readonly StringProperty SearchString = new StringProperty();

#region Initial

        public ViberFriendsListPopupContext() : base() {}

        protected override void Refresh(UserReadContext user)
        {
            // Cleared first so repeated refreshes do not add duplicate rows.
            _friends.Clear();

            //Незваные друзья (т.е. у кого в игре еще нет профиля)
            foreach (var note in AppModel.Social.Viber.Notes.Get().Where(note => !note.Has))
            {
                var friend = new ViberFriendsListItem();
                friend.Set(note, OnSuccessInvite, user);
                _friends.Add(friend);
            }

            // Sorted by name ignoring case under the current culture, so "anna" comes before
            // "Bob".
            _friends.Sort((left, right) => String.Compare(left.Name, right.Name, StringComparison.CurrentCultureIgnoreCase));

            Friends.Set(_friends);
        }

#endregion Initial

        public void OnClose()
        {
            Close(false);
        }

        /// <summary>
        /// Matching is a lower-cased substring test, so "an" finds both "Anna" and "Joan".
        /// </summary>
        public void OnSearch()
        {
            // Filters the sorted full list, so the order is kept; a null SearchString matches every
            // friend.
            Friends.Set(_friends.Where(friend => friend.Name.Value.ToLower().Contains((SearchString.Value ?? String.Empty).ToLower())));
        }

        private void OnSuccessInvite()
        {
            // Clearing the search keeps the field in line with the unfiltered list that Refresh
            // publishes.
            SearchString.Set(null);
            MarkAsDirty();
        }
    }
}
