/*
 * Base for global map menus that hold one note. Set takes the note from the popup state and
 * ignores the same reference; otherwise it raises NoteChanged and marks the context dirty and
 * resubscribed. NoteChanged stays true until this Refresh runs, so subclasses read it before
 * calling base.Refresh.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Popups.GlobalMap
{
    public class GlobalMapMenuContext<TNote> : PopupContextRefreshable<TNote>
        where TNote : class, INote
    {
        protected TNote Note;

        public bool NoteChanged { get; private set; }

        public long NoteId { get { return Note != null ? Note.Id : -1; } }

        protected sealed override void Set()
        {
            Set(CurrentState);
        }

        public virtual void Set(TNote value)
        {
            if (Note == value) return;
            NoteChanged = true;
            Note = value;
            MarkAsDirtyAndResubscribe();
        }

        protected override void Refresh(UserReadContext user)
        {
            if (NoteChanged)
                NoteChanged = false;
        }
    }
}
