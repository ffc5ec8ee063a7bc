/*
 * Keeps the set of known Facebook users: the signed-in user, the senders of pending requests, and
 * friends. It also maps them to their game social ids.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Misc;

namespace Assets.Model.Common.SocialInteraction.Facebook
{
	public class FacebookNoteManager : NoteManager<FacebookNote>
	{
		public FacebookNote GetBySocialId(string socialId)
		{
			if (string.IsNullOrEmpty(socialId))
			{
				return null;
			}

			// An empty or null id matches nothing, and notes without a game id are skipped.
			return Get().FirstOrDefault(note => note.SocialId != null && note.SocialId.Equals(socialId));
		}
		
		public void Update(FacebookAccountInfo info)
		{
			if (info == null)
			{
				return;
			}
			
			Update(new FacebookNote {Id = info.Id, Name = info.Name});
			if (info.Requests != null && info.Requests.Data != null)
			{
				// Adds request senders that are not known yet. Senders already in the set are not
				// updated again.
				foreach (var noteToUpdate in info.Requests.Data.Where(request => request.From != null && !Contains(request.From.Id)))
				{
					Update(noteToUpdate.From);
				}
			}

		}

		public void UpdateSocialIds(Dictionary<long, long> facebookIdToSocialId)
		{
			// Nothing changes for an empty map or an empty note set. Ids with no matching note are
			// skipped.
			if (facebookIdToSocialId == null || facebookIdToSocialId.Count == 0)
			{
				return;
			}

			if (Count == 0)
			{
				return;
			}

			foreach (var pair in facebookIdToSocialId)
			{
				var note = Notes[pair.Key];
				if (note != null)
				{
					// Prefixes the game id. For example, a pair mapping to 45 stores "um45".
					note.SocialId = string.Format("um{0}", pair.Value);
				}
			}
		}
	}
}
