using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    /// <summary>
    /// A Viber friend of the player: Has is true once the friend has a game account.
    /// </summary>
    public class ViberNote
    {
        public string Id;
        public string Name;
        public string SocialId;
        public DateTime? NextInvitationAvaliable;

        public bool Has
        {
            get { return !string.IsNullOrEmpty(SocialId); }
        }
    }

    public class ViberNoteManager
    {
        private readonly Dictionary<string, ViberNote> _notes = new Dictionary<string, ViberNote>();

        public IEnumerable<ViberNote> Get()
        {
            lock (_notes)
            {
                return _notes.Values.ToList();
            }
        }

        public ViberNote GetByViberId(string viberId)
        {
            if (string.IsNullOrEmpty(viberId))
            {
                return null;
            }

            lock (_notes)
            {
                ViberNote note;
                return _notes.TryGetValue(viberId, out note) ? note : null;
            }
        }

        /// <summary>
        /// A known friend keeps its game account and takes the new name and invitation time.
        /// </summary>
        public void Update(ViberNote note)
        {
            lock (_notes)
            {
                ViberNote known;
                if (_notes.TryGetValue(note.Id, out known))
                {
                    known.Name = note.Name;
                    known.NextInvitationAvaliable = note.NextInvitationAvaliable ?? known.NextInvitationAvaliable;
                    return;
                }

                _notes[note.Id] = note;
            }
        }

        public void Clear()
        {
            lock (_notes)
            {
                _notes.Clear();
            }
        }
    }
}
