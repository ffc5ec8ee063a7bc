/*
 * JSON shapes for a Facebook user, with a game id filled in locally, and for the data-wrapped list
 * returned by the friends call.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Misc;
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{	
	public class FacebookNote: INote
	{
		[Json("id")]
		public long Id { get; set; }

		[Json("name")]
		public string Name;

        /// <summary>
        /// Skipped during JSON handling. UpdateSocialIds sets it.
        /// </summary>
        [JsonSkip]
		public string SocialId;
	}

	public class FacebookNotes
	{
		[Json("data")]
		public List<FacebookNote> Data;
	}
}
