/*
 * Keeps notes in a dictionary keyed by their Id, so a note with a known Id replaces the stored
 * one. Contains, the indexer, both Update overloads and Clear lock the dictionary. The batch
 * Update then calls the PostUpdate hook that subclasses can override.
 */
using System.Collections.Generic;

namespace Assets.Model.Gameplay.Misc {
    public abstract class NoteManager<T> where T : class, INote {
        protected readonly Dictionary<long, T> Notes = new Dictionary<long, T>();

        protected NoteManager() {
        }

        public IEnumerable<T> Get() {
            return Notes.Values;
        }

        public bool Contains(long id) {
            lock(Notes) {
                return Notes.ContainsKey(id);    
            }
        }

        public T this[long id] {
            get {
                lock(Notes) {
                    T value;
                    // Returns null for an unknown id rather than throwing.
                    return Notes.TryGetValue(id, out value) ? value : null;
                }
            }
        }

        public int Count {
            get { return Notes.Count; }
        }

        public void Update(T note) {
            if(note == null) {
                return;
            }

            lock(Notes) {
                Notes[note.Id] = note;
            }
        }

        /// <summary>
        /// A null or empty batch returns early and skips PostUpdate; within a batch, a later note
        /// with a repeated Id wins.
        /// </summary>
        public void Update(IList<T> notes) {
            if(notes == null) {
                return;
            }

            if(notes.Count == 0) {
                return;
            }

            lock(Notes) {
                foreach(var note in notes) {
                    if (Notes.ContainsKey(note.Id)) {
                        Notes[note.Id] = note;
                    } else {
                        Notes.Add(note.Id, note);
                    }
                }
            }

            // Runs after the lock is released, and only from this batch overload.
            PostUpdate();
        }

        protected virtual void PostUpdate() {
        }

        public void Clear() {
            lock(Notes) {
                Notes.Clear();
            }
        }
    }
}
