/*
 * JSON shape of a user's pending app requests, with a filter on the data tag attached when each
 * request was sent.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{	
	public class FacebookRequests
	{
		[Json("data")]
		public List<FacebookRequest> Data;

		public List<FacebookRequest> GetByData(string data)
		{
			// A null tag selects untagged requests. Any other value must match exactly, so
			// "invite" selects only invites.
			return data == null 
				? Data.Where(request => request.Data == null).ToList()
				: Data.Where(request => request.Data != null && request.Data.Equals(data)).ToList();
		}
		
	}
	
	public class FacebookRequest
	{
		[Json("id")]
		public string Id;
	
		[Json("created_time")]
		public string CreationTime;
		
		[Json("data")]
		public string Data;
		
		[Json("message")]
		public string Message;
		
		[Json("to")]
		public FacebookNote To;
		
		[Json("from")]
		public FacebookNote From;
		
		[Json("application")]
		public FacebookApplication Application;
	}
}
