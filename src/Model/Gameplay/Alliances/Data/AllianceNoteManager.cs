/*
 * Keeps alliance notes and refreshes the member count of an already cached note from visited
 * alliance game data.
 */
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Misc;

namespace Assets.Model.Gameplay.Alliances.Data {
		
    public class AllianceNoteManager : NoteManager<AllianceNote> {

        public void UpdateFromVisitData(long id, AllianceGameData gameData) {
            // The lookup and the write both happen under the lock on Notes, as one step, with
            // respect to other code that locks the same object.
            lock (Notes) {
                AllianceNote note;
                // Ids with no note are ignored, and no new note is created.
                if (!Notes.TryGetValue(id, out note)) return;
                note.MembersCount = gameData.MembershipData.Members.Count;
            }
        }
    }

}
