/*
 * Credentials kept for the auth server and sent by AuthenticateCmd. One Update fills the social
 * id, security key and cluster from a successful authentication and marks the object
 * authenticated. The other copies email and password from a global user creation request.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Login
{
	public class AuthServerUserCredentials
	{
		[Json("i")] public long? SocialId;
		[Json("e")] public string Email;
		[Json("p")] public string Password;
		[Json("a")] public string AuthSecurityKey;
		[Json("s")] public int? ClusterId;

		/// <summary>
		/// Excluded from serialization, so a deserialized copy starts as false.
		/// </summary>
		[JsonSkip] public bool IsAuthenticated;

		public bool IsGuest 
		{ 
			// A user is a guest when there is no email and no password, even if a SocialId is set.
			get { return string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(Password); }
		}

		public bool IsEmpty
		{
			// True only when all five serialized fields are unset.
			get { return SocialId == null && string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(Password) && string.IsNullOrEmpty(AuthSecurityKey) && ClusterId == null; }
		}

		public void Update(AuthenticateCmd.Output dto)
		{
			SocialId = dto.SocialId;
			AuthSecurityKey = dto.AuthSecurityKey; 
			ClusterId = dto.CurrentClusterId;
			IsAuthenticated = true;
		}

		public void Update(CreateGlobalUserCmd.Input dto)
		{
			Email = dto.Email;
			Password = dto.Password;
		}

		public override string ToString()
		{
			// Password and security key show as *** when set; the ids and email appear as they
			// are.
			return string.Format("(Sid='{0}', Email='{1}', Pass='{2}', SecKey='{3}' Cluster='{4}')", SocialId, Email,
				string.IsNullOrEmpty(Password) ? string.Empty : "***",
				string.IsNullOrEmpty(AuthSecurityKey) ? string.Empty : "***", ClusterId);
		}
	}
}
