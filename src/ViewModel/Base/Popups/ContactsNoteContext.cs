/*
 * Drives a popup for writing a note about another user and picking its category. Set loads any
 * saved favorite entry for State.UserId, fills Comment and the category list, and falls back to
 * the Revenge category with an empty comment when there is no entry. OnSelectType records the
 * picked category in _favoriteTypeId, which OnSubmit later stores with the trimmed comment.
 * OnDelete stores the entry as Removed instead. Each of the two reports back through the State
 * callbacks and then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;

namespace Assets.ViewModel.Base.Popups
{
	public class ContactsNoteContext : PopupContext<ContactsNoteContext.State>
	{
		public readonly BoolProperty IsVisible = new BoolProperty();
		public readonly StringProperty Comment = new StringProperty();
		public readonly BoolProperty IsRobbery = new BoolProperty();
		public readonly BoolProperty IsIntelligence = new BoolProperty();
		public readonly BoolProperty IsHelp = new BoolProperty();
		public readonly BoolProperty IsInfo = new BoolProperty();
		public readonly BoolProperty IsCooperation = new BoolProperty();
		public readonly BoolProperty IsRevenge = new BoolProperty();
		public readonly BoolProperty DeleteButtonVisibility = new BoolProperty();
		public readonly ContextList<FavoriteUserTypeItemContext> FavoriteUserTypesList = new ContextList<FavoriteUserTypeItemContext>();

		/// <summary>
		/// Category ids mapped to their title keys. Each pair becomes one item in
		/// FavoriteUserTypesList.
		/// </summary>
		private readonly Dictionary<int, string> _favoriteUserTypeIdTitles = new Dictionary<int, string>
			{
				{1, "popups-contactsNote-noteTypeAttack"},
				{7, "popups-contactsNote-noteTypeFriend"},
				{3, "popups-contactsNote-noteTypeIntelligence"},
				{6, "popups-contactsNote-noteTypeRevenge"},
				{8, "popups-contactsNote-noteTypeInfo"}
			};

		private long _userId;
		private FavoriteUserTypeId _favoriteTypeId;
		/// <summary>
		/// Stays null when the user has no saved entry. Set uses that to choose the default
		/// category and to hide the delete button.
		/// </summary>
		private FavoriteUser _currFavoriteUser;

		protected override void Set()
		{
			_userId = CurrentState.UserId;

			using (var user = AppModel.ReadUser())
			{
				_currFavoriteUser = user.KnownUsers.GetFavoriteUser(_userId);

				if (_currFavoriteUser != null)
				{
					Comment.Set(ReplaceNewLine(_currFavoriteUser.Comment));
					// This runs before the list is rebuilt, so it only clears items left from an
					// earlier use. The saved category is marked through IsActive in
					// CleateFavoriteUserTypeList.
					OnSelectType(_currFavoriteUser.TypeId);
				}
			}

			FavoriteUserTypesList.Set(CleateFavoriteUserTypeList());

			if (_currFavoriteUser == null)
			{
				Comment.Set(string.Empty);
				OnSelectType(FavoriteUserTypeId.Revenge);

				// A new note gets its default item marked explicitly, because IsActive is false
				// for every item when _currFavoriteUser is null.
				ActivateFavoriteUserType(_favoriteTypeId);
			}

			DeleteButtonVisibility.Set(_currFavoriteUser != null);

			IsVisible.Set(true);
		}

		private void DeactivatePreviousType(FavoriteUserTypeId typeId)
		{
			// The typeId argument is not read. Every item is deactivated, whichever one was active
			// before.
			foreach (var item in FavoriteUserTypesList)
			{
				item.Deactivate();
			}
		}

		private IEnumerable<FavoriteUserTypeItemContext.Params> CleateFavoriteUserTypeList()
		{
			// The Select is deferred, so _currFavoriteUser is read when the list enumerates it,
			// not when this method returns.
			return _favoriteUserTypeIdTitles.Select(val =>
				{
					bool isActive = _currFavoriteUser != null && (int)_currFavoriteUser.TypeId == val.Key;

					return new FavoriteUserTypeItemContext.Params
						{
							UserTypeId = (FavoriteUserTypeId) val.Key,
							Title = val.Value,
							IsActive = isActive,
							Callback = OnSelectType
						};
				});
		}

		private void ActivateFavoriteUserType(FavoriteUserTypeId typeId)
		{
			foreach (var item in FavoriteUserTypesList.List.Where(item => item.FavoriteTypeId == typeId))
			{
				item.Activate();
				// Only the first matching item is activated.
				break;
			}
		}

		private string ReplaceNewLine(string source)
		{
			// Each CR and each LF becomes one space, so "a\r\nb" becomes "a  b". A null or empty
			// string is returned unchanged.
			return !string.IsNullOrEmpty(source) ? source.Replace('\r', ' ').Replace('\n', ' ') : source;
		}

		public void OnSubmit()
		{
			// A null comment is saved as an empty string. Otherwise surrounding whitespace is
			// trimmed, so "  hi " is saved as "hi".
			var market = Comment.Value == null ? string.Empty : Comment.Value.Trim();

			using (var user = AppModel.EditUser())
			{
				user.KnownUsers.MarkFavoriteUser(user, _userId, _favoriteTypeId, market);
			}

			if (CurrentState.OnNoteSaved != null)
			{
				CurrentState.OnNoteSaved(_favoriteTypeId);
			}

			Comment.Set(string.Empty);
			ClosePopup();
		}

		public void OnDelete()
		{
			var market = Comment.Value == null ? string.Empty : Comment.Value.Trim();

			using (var user = AppModel.EditUser())
			{
				// Deleting goes through the same call as saving, using the Removed type, and still
				// passes the current comment.
				user.KnownUsers.MarkFavoriteUser(user, _userId, FavoriteUserTypeId.Removed, market);
			}

			Comment.Set(string.Empty);

			if (CurrentState.OnNoteRemoved != null)
			{
				CurrentState.OnNoteRemoved();
			}

			ClosePopup();
		}

		public void OnSelectType(FavoriteUserTypeId typeId)
		{
			// All items are deactivated before the new type is stored, so the list never keeps an
			// old item active.
			DeactivatePreviousType(_favoriteTypeId);
			_favoriteTypeId = typeId;
		}

		public class State
		{
			public Action<FavoriteUserTypeId> OnNoteSaved;
			public Action OnNoteRemoved;
			public long UserId;
		}
	}
}
