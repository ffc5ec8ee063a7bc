/*
 * Generic popup base that holds the note being shown. Set() takes the popup's current state as the
 * note. Set(TNote) raises NoteChanged only when a different instance arrives, and Refresh clears
 * the flag again. This lets subclasses that call base.Refresh last react to a new note exactly
 * once.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapMenuContext<TNote> : PopupContextRefreshable<TNote> where TNote : class, INote<long>
	{
		protected TNote Note;

		public GlobalMapMenuContext()
		{
		}

		public bool NoteChanged { get; private set; }

		/// <summary>
		/// Returns -1 when no note has been set.
		/// </summary>
		public long NoteId { get { return Note == null ? -1 : Note.Id; } }

		protected sealed override void Set()
		{
			base.Set();
			Set(CurrentState);
		}

		public virtual void Set(TNote value)
		{
			// Reference equality: setting the same instance again does not mark the note as
			// changed.
			if (Note == value)
				return;

			NoteChanged = true;
			Note = value;
		}

		protected override void Refresh(UserReadContext user)
		{
			if (NoteChanged)
				NoteChanged = false;
		}
	}
}
