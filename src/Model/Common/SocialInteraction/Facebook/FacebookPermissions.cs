/*
 * Parsed /me/permissions list, plus the permission names the manager requests.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Serialization;

namespace Assets.Model.Common.SocialInteraction.Facebook
{

	public class FacebookPermissions
	{
		public const string Info = "public_profile";
		public const string Friends = "user_friends";
		public const string Publish = "publish_actions";
		
		[Json("data")]
		public List<FacebookPermission> Data;

		/// <summary>
		/// True only when an entry with exactly this name has the status "granted". A declined
		/// user_friends entry, an empty key or an empty list all return false.
		/// </summary>
		public bool HasPermission(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			if (Data == null || Data.Count == 0)
			{
				return false;
			}

			var perm = Data.FirstOrDefault(p => p.Name != null && p.Name.Equals(key));
			return perm != null && perm.Status.Equals("granted");
		}
	}
}
