/*
 * Defines the base for each item drawn on the global map: a map position and an Initialized flag
 * that is set by the first Refresh. The generic layer holds the note behind the item, exposes its
 * Id as the set key, and uses NoteChanged so that OnRefresh in derived classes can rebuild costly
 * views only after a different note was assigned.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public abstract class GlobalMapItemContext : RefreshableContext
    {
        public abstract void OpenMenu();
        protected abstract void OnRefresh(UserReadContext user);

        public readonly MapPosProperty Position = new MapPosProperty();
        public bool Initialized { get; private set; }

        protected override void Refresh(UserReadContext user)
        {
            Initialized = true;

            OnRefresh(user);
        }
    }

    public abstract class GlobalMapItemContext<TNote> : GlobalMapItemContext, ISettableContext<TNote>, IKeyAdapter
        where TNote : class, INote
    {
        protected TNote Note;
        public bool NoteChanged { get; private set; }

        /// <summary>
        /// -1 stands for an item with no note yet, and it is also the value of Key.
        /// </summary>
        public long NoteId
        {
            get { return Note != null ? Note.Id : -1; }
        }

        public GlobalMapItemContext()
        {
            // True from the start, so the first OnRefresh builds the view.
            NoteChanged = true;
        }

        public long Key
        {
            get { return NoteId; }
        }

        public virtual void Set(TNote value)
        {
            // A different object with the same Id counts as equal by default, so it is not stored
            // and no refresh is triggered.
            if (ReferenceEquals(Note, value) || CheckEquals(value))
                return;

            NoteChanged = true;
            Note = value;
            MarkAsDirtyAndResubscribe();
        }

        protected virtual bool CheckEquals(TNote value)
        {
            return NoteId == value.Id;
        }

        /// <summary>
        /// OnRefresh runs inside base.Refresh and sees NoteChanged still true; it is cleared only
        /// afterwards, so each new note is seen as changed by exactly one refresh.
        /// </summary>
        protected sealed override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            NoteChanged = false;
        }
    }
}
