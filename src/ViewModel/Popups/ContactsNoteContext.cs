/*
 * Popup view model for attaching a note to another player. It loads any saved favourite record for
 * the user id in State, fills the comment and a list of selectable note types, and writes the
 * choice back through the user model. Set picks the initial type: the stored one, or Revenge when
 * no record exists. It builds one item per title map entry, and selecting an item calls back into
 * OnSelectType. Submit and delete both trim the comment, save it through MarkFavoriteUser, fire
 * the matching State callback and close the popup.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter.Contacts;
using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;

namespace Assets.ViewModel.Popups 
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
		public readonly Collection<FavoriteUserTypeItemContext> FavoriteUserTypesList = new Collection<FavoriteUserTypeItemContext>(); 
		
		private long _userId;
		private FavoriteUserTypeId _favoriteTypeId;
		/// <summary>
		/// Drives the type list: each key becomes one selectable item and each value is its
		/// localization key, so only these five types appear in the popup.
		/// </summary>
		private readonly Dictionary<FavoriteUserTypeId, string> _favoriteUserTypeIdTitles = new Dictionary<FavoriteUserTypeId, string>
		{
			{ FavoriteUserTypeId.Robbery, "popups-contactsNote-noteTypeAttack"},
			{ FavoriteUserTypeId.Cooperation, "popups-contactsNote-noteTypeFriend"},
			{ FavoriteUserTypeId.Intelligence, "popups-contactsNote-noteTypeIntelligence"},
			{ FavoriteUserTypeId.Revenge, "popups-contactsNote-noteTypeRevenge"},
			{ FavoriteUserTypeId.Info, "popups-contactsNote-noteTypeInfo"},
		};

		/// <summary>
		/// Null when the player has no saved note; Set uses this to choose between edit mode
		/// (stored values, delete button shown) and new-note mode.
		/// </summary>
		private FavoriteUser _currFavoriteUser;

		protected override void Set() 
		{
			_userId = CurrentState.UserId;
			using (var reader = AppModel.ReadUser())
			{
				_currFavoriteUser = reader.KnownUsers.GetFavoriteUser(_userId);
				if (_currFavoriteUser != null)
				{
					Comment.Set(_currFavoriteUser.Comment);
					OnSelectType(_currFavoriteUser.TypeId);
				}
			}

			FavoriteUserTypesList.Set(CleateFavoriteUserTypeList());
			// For a new note the list is built before Revenge is chosen, so
			// ActivateFavoriteUserType can find and highlight its item.
			if (_currFavoriteUser==null)
			{
				Comment.Set(string.Empty);
				OnSelectType(FavoriteUserTypeId.Revenge);
				ActivateFavoriteUserType(_favoriteTypeId);
			}

			DeleteButtonVisibility.Set(_currFavoriteUser != null);
			IsVisible.Set(true);
		}

		private void DeactivatePreviousType(FavoriteUserTypeId typeId)
		{
			foreach (var favoriteUserTypeItemContext in FavoriteUserTypesList)
			{
				favoriteUserTypeItemContext.Deactivate();
			}
		}

		private IEnumerable<FavoriteUserTypeItemContext> CleateFavoriteUserTypeList()
		{
			return _favoriteUserTypeIdTitles.Select(val =>
			{
				var item = new FavoriteUserTypeItemContext();
				item.Set(val.Key, val.Value);
				item.OnSelect += OnSelectType;
				// Highlights the stored type when editing; for a new note nothing is active yet,
				// and Set activates Revenge afterwards.
				if (_currFavoriteUser!=null && _currFavoriteUser.TypeId == val.Key)
				{
					item.Activate();
				}
				return item;
			});
		}

		private void ActivateFavoriteUserType(FavoriteUserTypeId typeId)
		{
			// Returns after the first match, so at most one item of the given type is activated.
			foreach (var item in FavoriteUserTypesList.Where(item => item.FavoriteTypeId == typeId))
			{
				item.Activate();
				return;
			}
		}

		public void ClosePopup () 
		{
			Close (false);
		}
		
		public void OnSubmit()
		{ 
			// A null comment is saved as empty and surrounding whitespace is dropped, e.g. "  late
			// " is stored as "late".
			var comment = Comment.Value != null ? Comment.Value.Trim() : string.Empty;
			using (var user = AppModel.EditUser ())
			{
				user.KnownUsers.MarkFavoriteUser (user, _userId, _favoriteTypeId, comment);
			}
			if (CurrentState.OnNoteSaved!=null)
			{
				CurrentState.OnNoteSaved(_favoriteTypeId);
			}
			Comment.Set(string.Empty);
			ClosePopup ();
		}

		public void OnDelete()
		{ 
			var comment = Comment.Value != null ? Comment.Value.Trim() : string.Empty;
			using (var user = AppModel.EditUser ())
			{
				// Deletion is a save with the Removed type rather than a separate call; the
				// trimmed comment is still passed.
				user.KnownUsers.MarkFavoriteUser (user, _userId, FavoriteUserTypeId.Removed, comment);
			}
			Comment.Set(string.Empty);
			if (CurrentState.OnNoteRemoved!=null)
			{
				CurrentState.OnNoteRemoved();
			}
			ClosePopup ();
		}

		public void OnSelectType (FavoriteUserTypeId typeId) 
		{
			// Clears the highlight of every item currently in the list before the new type is
			// remembered.
			DeactivatePreviousType(_favoriteTypeId);
			_favoriteTypeId = typeId;
		}

		public class State
		{
			/// <summary>
			/// Optional callbacks, each checked for null before use; OnNoteSaved receives the type
			/// that was saved.
			/// </summary>
			public System.Action<FavoriteUserTypeId> OnNoteSaved;
		    public System.Action OnNoteRemoved;
			public long UserId;
		}
    }
}
