/*
 * Wraps the Facebook SDK for the game: initialization, login, permission grants, loading the
 * profile and friends, sending and closing app requests, and throttling invites. The parameterless
 * UpdateAccount starts a chain that loads /me, then friends, then asks the game for friends' game
 * ids, then handles pending requests. ProcessRequests turns incoming invites into an inviter
 * binding and incoming gifts into a gift command. AccountInfo, Friends and Notes hold the cached
 * Facebook state. Logout and Clear drop that state. Most SDK calls are wrapped so that synchronous
 * exceptions are logged and passed to the callback as a failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Stats;
using Assets.Serialization;
using Facebook;

namespace Assets.Model.Common.SocialInteraction.Facebook
{

	public class FacebookManager
	{
		/// <summary>
		/// Local settings key holding the time of the last sent invite, stored as a
		/// DateTime.ToBinary long in string form. ProcessFbInvitationResult writes it and
		/// CheckInvitationDate reads it.
		/// </summary>
		private const string FbLastInvitationDateKey = "FacebookManager.FbLastInvitationDate";
		/// <summary>
		/// Sent as the 'fields' parameter of the /me call in UpdateAccount, so pending app requests
		/// and permissions come back in the same response as the profile.
		/// </summary>
		private const string UserFiedsGraph = "id,name,first_name,last_name,locale,link,timezone,gender,apprequests,permissions";
		private const string FriendsFieldsGraph = "id,name";
		private const string VersionPrefix = "/v2.2";
		public readonly FacebookNoteManager Notes = new FacebookNoteManager();
		/// <summary>
		/// Data tag attached to outgoing app requests. ProcessRequests uses the same tags with
		/// FacebookRequests.GetByData to sort incoming requests into invites and gifts.
		/// </summary>
		private readonly Dictionary<RequestType, string> _requestTypesData = new Dictionary<RequestType, string>
		{
			{RequestType.SendResourcesGift, "resGift"},
			{RequestType.SendInvite, "invite"}
		};
		/// <summary>
		/// Passed to FB.AppRequest by SendRequest next to OGActionType.Send. A request type with no
		/// entry here gets null.
		/// </summary>
		private readonly Dictionary<RequestType, string> _openGraphRequests = new Dictionary<RequestType, string>
		{
			{RequestType.SendResourcesGift, "746516125443155"}
		};
		/// <summary>
		/// Multicast delegate that PerformAfterInit appends to while the SDK is not yet
		/// initialized. The FB.Init completion handler invokes it.
		/// </summary>
		private Action _initCallbacks;
		#region Log
		
		private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
		
		#endregion
		
		public readonly EventNoExcept OnLogInOut = new EventNoExcept("FacebookManager.LogInOutEvent");
		public readonly EventNoExcept OnInfoUpdate = new EventNoExcept("FacebookManager.OnInfoUpdateEvent");

		public bool CanUse;
		/// <summary>
		/// Snapshot of FB.IsLoggedIn taken when this object is constructed. SetLoginState compares
		/// against it.
		/// </summary>
		private bool _loginState = FB.IsLoggedIn;

		public void SetLoginState(bool loggedIn)
		{
			// Raises OnLogInOut only on a real transition. For example, reporting true twice in a
			// row enqueues one event, not two.
			if (_loginState == loggedIn)
			{
				return;
			}

			_loginState = loggedIn;
			OnLogInOut.Enqueue();
		}

		public bool CanUseFacebook()
		{
			return true;
		}

		/// <summary>
		/// Shared response handler for IGraphResult. Success is false only when Error is non-empty.
		/// When RawResult parses, info is the parsed object. A parse failure is logged but still
		/// reports success, with a null info. An empty body also reports success with a null info.
		/// Callers therefore have to check info as well as success.
		/// </summary>
		public static void ProcessApiResponce<T>(global::Facebook.Unity.IGraphResult result, string actionName, Action<bool, T, string> callback) where T : class
		{
			T info = null;
			var success = true;
			if (!string.IsNullOrEmpty(result.Error))
			{
				Log.WarnFormat("Action [{0}] error: [{1}]", actionName, result.Error);
				success = false;
			}
			else if (!string.IsNullOrEmpty(result.RawResult))
			{
				Log.InfoFormat("Action [{0}] successful: [{1}]", actionName, result.RawResult);
				try
				{
					info = result.RawResult.FromJsonStr<T>();
				}
				catch (Exception e)
				{
					Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof(T).Name), e);
				}
			}
			else
			{
				Log.InfoFormat("Action [{0}] finished with empty response", actionName);
			}

			if (callback != null)
			{
				callback(success, info, result.Error);
			}
		}

		#region Properties
		
		public bool IsLoggedIn
		{
			get
			{
				return FB.IsLoggedIn;
			}
		}
		
		public string UserId
		{
			get
			{
				return FB.UserId;
			}
		}
		
		/// <summary>
		/// Replaced by UpdateAccount and set to null by Clear. SetPermissions and LoadPermissions
		/// create an empty instance when none exists, just to hold permissions.
		/// </summary>
		public FacebookAccountInfo AccountInfo { get; private set; }
		/// <summary>
		/// Filled only by a successful RequestFriends call.
		/// </summary>
		public List<FacebookNote> Friends { get; private set; }
		
		public FacebookPermissions Permissions
		{
			get
			{
				// Null until either the account or the permissions have been loaded, so every
				// permission check treats "not loaded" as "not granted".
				return AccountInfo == null ? null : AccountInfo.Permissions;
			}
		}
		
		#endregion
		
		#region Methods
		
		public FacebookCredentials CreateCredentials()
		{
			// Returns null when logged out. Callers such as ProcessRequests and
			// ConnectAccountWithFacebook use the result directly.
			if (!IsLoggedIn)
			{
				return null;
			}

			return new FacebookCredentials
			{
				AccessToken = FB.AccessToken, 
				UserId = FB.UserId
			};
		}
		
		public void Init()
		{
			// Calling Init again after the SDK is initialized does nothing. Callbacks queued
			// through PerformAfterInit run when FB.Init reports completion. An exception thrown
			// synchronously by FB.Init is only logged, so the queued callbacks do not run.
			if (FB.IsInitialized)
			{
				return;
			}

			Log.Info("Call init");

			try
			{
				FB.Init(
					() => 
					{
						Log.InfoFormat("Successfully inited [LoggedIn={0}]", FB.IsLoggedIn, FB.AccessToken);
						if (_initCallbacks != null) _initCallbacks();
					});
			}
			catch (Exception e)
			{
				Log.Error("Failed to init", e);
			}
		}
		
		public void PerformAfterInit(Action callback)
		{
			// A null callback is ignored. Otherwise the callback runs immediately when the SDK is
			// ready, or is queued in _initCallbacks to run on init completion.
			if (callback == null)
			{
				return;
			}
			
			if (FB.IsInitialized)
			{
				callback();
			} else
			{
				_initCallbacks += callback;
			}
		}
		
		public void Login(Action<bool, string> callback)
		{
			// Before initialization this returns without ever invoking the callback, so callers
			// waiting on it get no answer.
			if (!FB.IsInitialized)
			{
				return;
			}

			try
			{
				// Requests the basic profile and the friends list together, producing
				// "public_profile,user_friends".
				var scope = string.Format("{0},{1}", FacebookPermissions.Info, FacebookPermissions.Friends);
				Log.InfoFormat("Call login with scope: [{0}]", scope);
				FB.Login(scope, result =>
				{
					var success = false;
					if (result.Error != null)
					{
						Log.WarnFormat("Login failed: [Error={0}]", result.Error);
					} else if (!FB.IsLoggedIn)
					{
						Log.InfoFormat("Login canceled by user");
					}
					else
					{
						Log.InfoFormat("Login success: [UserId={0}]", FB.UserId);
						success = true; 
					}
										
					if (callback != null)
					{
						callback(success, result.Error);
					}
				});
			} catch(Exception e)
			{

				Log.Error("Failed to login", e);
				if (callback != null)
				{

					// Synchronous SDK exceptions are reported through the same callback, using the
					// exception message as the error.
					callback(false, e.Message);
				}
			}
		}

		public void LoginAndConnect(Action<bool, string> loginCallback, Action<string> connectCallback)
		{
			// Logs in, then checks the Facebook id already stored for this game account. If none
			// is stored, the account is bound through ConnectAccountWithFacebook. If a different
			// id is stored, the user is logged out and given a localized error. If the ids match,
			// success is reported.
			AppModel.Social.Facebook.Login((success, error) =>
			{
				if (!success)
				{
					if (loginCallback != null)
					{
						loginCallback(false, error);
					}
					return;
				}

				
				if (string.IsNullOrEmpty(AppModel.Settings.SocialUser.FacebookUserId))
				{
					ConnectAccountWithFacebook(loginCallback, connectCallback);
				}
				else
				{
					if (!AppModel.Settings.SocialUser.FacebookUserId.Equals(AppModel.Social.Facebook.UserId))
					{
						// Logs out before reporting, so the session does not stay on a Facebook
						// account that is bound to a different game account.
						Logout();
						if (loginCallback != null)
						{
							loginCallback(false, Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-settings-profile-accountBoundToOtherFacebook"));
						}
					}
					else
					{
						if (loginCallback != null)
						{
							loginCallback(true, null);
						}
					}
				}
			});
		}
		
		public bool HasPermission(string key)
		{
			// Returns false while permissions are not loaded, as well as when the grant is missing
			// or declined.
			return Permissions != null && Permissions.HasPermission(key);
		}
		
		/// <summary>
		/// Re-runs FB.Login with the extra scope, then reloads /me/permissions so HasPermission
		/// reflects what was actually granted. An empty scope returns without calling back.
		/// </summary>
		/// <summary>
		/// Posts the shared story when logged in and sharing is on; missing permissions are asked
		/// for first, and the story is posted only once they are granted.
		/// </summary>
		public void Share(Assets.Model.Base.Common.SocialInteraction.Facebook.Sharing.IShareAction shareAction)
		{
			if (!FB.IsLoggedIn || !AppModel.Settings.Features.FbSharingEnabled)
			{
				return;
			}

			var action = shareAction.GetShareAction();
			// Checked against the cached permissions. Anything not yet loaded counts as missing.
			var missing = shareAction.RequiredPermissions.Where(p => !HasPermission(p)).ToArray();
			if (missing.Length == 0)
			{
				action();
				return;
			}

			// The missing names are joined into one scope string, for example ["publish_actions"]
			// becomes "publish_actions".
			RequestAdditionalPermissions(string.Join(",", missing), (success, error) =>
			{
				// Checks again after the reload, because success only means the dialog and the
				// reload returned without error. The user may still have declined a permission.
				if (success && missing.All(HasPermission))
				{
					action();
				}
				else
				{
					Log.WarnFormat("Share: required permissions not granted: {0}", error);
				}
			});
		}

		/// <summary>
		/// Runs FB.Login again with the extra scope, then reloads permissions through
		/// LoadPermissions. The callback therefore receives the reload's outcome. If the SDK is not
		/// initialized or the scope is empty, the method returns without calling back.
		/// </summary>
		public void RequestAdditionalPermissions(string permissons, Action<bool, string> callback)
		{
			if (!FB.IsInitialized)
			{
				return;
			}

			Log.InfoFormat("Request additional permission: [{0}]", permissons);
			if (string.IsNullOrEmpty(permissons))
			{
				return;
			}

			try
			{
				FB.Login(permissons, (result) => 
				{
					if (result.Error != null)
					{
						Log.WarnFormat("Request permission finished with error: [{0}]", result.Error);

						if (callback != null)
						{
							callback(false, result.Error);
						}
					}
					else
					{
						Log.InfoFormat("Request permission finished without errors");
						LoadPermissions(callback);
					}
				});
			} catch (Exception e)
			{
				Log.Error("Failed to request additional permission", e);
				if (callback != null)
				{
					callback(false, e.Message);
				}
			}
		}
		
		public void Logout()
		{
			// When already logged out, nothing is cleared.
			if (!FB.IsLoggedIn)
			{
				return;
			}
			
			Log.Info("Call logout");
			
			try
			{
				FB.Logout();
			} catch (Exception e)
			{
				Log.Error("Failed to logout", e);
			}
			
			// Cached state is cleared even if FB.Logout threw.
			Clear();
		}
		
		public void UpdateAccount(FacebookAccountInfo info)
		{
			// Unlike the parameterless overload, this only stores the given account and merges it
			// into Notes. It loads no friends and processes no requests.
			AccountInfo = info;
			Notes.Update(info);
		}

		public void SetPermissions(FacebookPermissions permissions)
		{
			// A null value leaves the current permissions in place.
			if (permissions == null)
			{
				return;
			}

			if (AccountInfo == null)
			{
				// Creates an empty account so permissions can be stored before /me has loaded.
				AccountInfo = new FacebookAccountInfo();
			}

			AccountInfo.Permissions = permissions;
		}

		public void UpdateAccount()
		{
			if (!FB.IsLoggedIn)
			{
				return;
			}

			Log.Info("Call LoadUserInfo");
			
			try
			{
				FB.API(VersionPrefix + "/me", HttpMethod.GET, result =>
				    {
						// If the call fails or the response does not parse, info is null and the
						// chain stops. The previous AccountInfo is kept.
						ProcessResponce<FacebookAccountInfo>(result, "LoadAccountInfo", (success, info, messge) =>
						{
							if (info == null)
							{
								return;
							}
							
							AccountInfo = info;
							Notes.Update(info);
							// Continues the chain: friends are loaded next, and pending requests
							// are handled after that.
							UpdateFriends();
						});
					}, new Dictionary<string, string>
					{
						{ "fields", UserFiedsGraph }
					});
			} catch (Exception e)
			{
				Log.Error("Failed to load FB account info", e);
			}
		}

		public void UpdateFriends()
		{
			// If RequestFriends returns early (logged out or no user_friends grant), this callback
			// never runs, so ProcessRequests is not reached either.
			RequestFriends(() =>
			{
				// Friends without a game id are sent to GetFacebookUsersCmd. ProcessRequests runs
				// from that command's IfOk handler, or immediately when every friend already has a
				// game id.
				var idsToSend = Notes.Get()
					.Where(note => string.IsNullOrEmpty(note.SocialId))
					.Select(note => note.Id)
					.ToList();

				if (idsToSend.Count > 0)
				{
					new GetFacebookUsersCmd(idsToSend).IfOk(cmd =>
				    {
						ProcessRequests();
					}).Execute();
				}
				else
				{
					ProcessRequests();
				}
			});
		}

		public void ProcessRequests()
		{
			// Does nothing while the app is inactive or before the account's requests are loaded.
			if (!AppModel.IsActive)
			{
				return;
			}
			
			if (AccountInfo == null || AccountInfo.Requests == null)
			{
				return;
			}
			
			var inviteRequests = AccountInfo.Requests.GetByData(_requestTypesData[RequestType.SendInvite]);

			bool isInvited;
			using (var userContext = AppModel.ReadUser())
			{
				// True when no inviter social id is stored in the user's game data yet. Only then
				// is an invite used to bind an inviter.
				isInvited = string.IsNullOrEmpty(userContext.RawGameData.CommonData.InviterSocialId);
			}

			if (isInvited)
			{
				// Sorts newest first by parsed creation time, so a request created later comes
				// before an earlier one.
				inviteRequests.Sort((left, right) => DateTime.Parse(right.CreationTime).CompareTo(DateTime.Parse(left.CreationTime)));
				var invite = inviteRequests.FirstOrDefault();
				if (invite != null && invite.From != null)
				{
					// Taken out of the list so the bulk close below does not close it. It is
					// closed only after SetInviterCmd succeeds.
					inviteRequests.Remove(invite);
					var credentials = CreateCredentials();
					credentials.InviterId = invite.From.Id.ToString(CultureInfo.InvariantCulture);
					new Assets.Model.Gameplay.Facebook.SetInviterCmd(credentials).IfOk(cmd =>
					{
						CloseRequests(new []{ invite.Id });
					}).Execute();
				}
			}
			
			// Closes every remaining invite. This includes all of them when an inviter is already
			// set.
			CloseRequests(inviteRequests.Select(request => request.Id).ToArray());

			// Gifts are handed to the game but not closed here.
			var resRequests = AccountInfo.Requests.GetByData(_requestTypesData[RequestType.SendResourcesGift]);
			if (resRequests.Count == 0)
			{
				return;
			}

			var giftList = resRequests.Where(request => request.From != null)
				.Select(r =>
					{
						// Senders not found in Notes yield null. From carries the friend's
						// Facebook id in invariant form, and FromSocialId carries the game id set
						// by UpdateSocialIds.
						var friend = Notes[r.From.Id];
						if (friend == null)
						{
							return null;
						}
						return new ClientGiftRequest
						{
							RequestId = r.Id,
							CreatedTime = r.CreationTime,
							From = friend.Id.ToString(CultureInfo.InvariantCulture),
							FromSocialId = friend.SocialId
						};
					}).ToList();

			if (giftList.Count > 0)
			{
				new Assets.Model.Gameplay.Stats.Commands.InitializeGiftsCmd(giftList).Execute();
			}
		}

		public void SendResourcesGift(string[] fbRecipients, Action<bool, FacebookRequestResult, string> callback)
		{
			if (!FB.IsLoggedIn)
			{
				return;
			}
			// Gifts go through SendRequest with localized texts. When logged out, the method
			// returns without calling back.
			SendRequest(fbRecipients, 
			            Assets.Model.Common.Localization.Localizer.Instance.Localize("common-facebook-resourcesGiftTitle"),
			            Assets.Model.Common.Localization.Localizer.Instance.Localize("common-facebook-resourcesGiftMessage"),
			            RequestType.SendResourcesGift, callback);
		}
		
		public void SendInvites(string[] fbRecipients = null, Action<bool, FacebookRequestResult, string> callback = null)
		{
			if (!FB.IsLoggedIn)
			{
				return;
			}
			
			// A null recipient list is logged as a count of zero.
			Log.InfoFormat("Call LoadFriends with [RecipientsCount={0}]", fbRecipients == null ? 0 : fbRecipients.Length);

			string type;

			if (!_requestTypesData.TryGetValue(RequestType.SendInvite, out type))
			{
				type = string.Empty;
			}
			
			try
			{
				// Tags the request with the invite data string, so the receiver's ProcessRequests
				// can recognize it.
				FB.AppRequest (
				    Assets.Model.Common.Localization.Localizer.Instance.Localize("common-facebook-inviteFriendsMessage"),
						fbRecipients, 
						null, 
						null, 
						null,
				    type,
					Assets.Model.Common.Localization.Localizer.Instance.Localize("common-facebook-inviteFriendsTitle"),
				    result =>
					{
						ProcessResponce<FacebookRequestResult>(result, RequestType.SendInvite.ToString(), (success, requestResult, message) =>
						{
							// Records the invite time for CheckInvitationDate before the caller's
							// callback runs.
							ProcessFbInvitationResult(success, requestResult, message);
							if (callback != null)
							{
								callback(success, requestResult, message);
							}
						});
					});
			} catch (Exception e)
			{
				Log.Error("Failed to show InviteFriends window", e);

				if (callback != null)
				{
					callback(false, null, e.Message);
				}
			}
		}
		
		public void CloseRequests(string[] requestsToClose)
		{
			if (!FB.IsLoggedIn)
			{
				return;
			}

			Log.InfoFormat("Call CloseRequests for {0} requests", requestsToClose == null ? 0 : requestsToClose.Length);
			// When logged out, or when the list is null or empty, no call is made. Empty entries
			// are also filtered out. For example, ["1", "", null, "2"] sends ids "1,2" in a single
			// DELETE to the version root.
			if (requestsToClose == null || requestsToClose.Length == 0)
			{
				return;
			}

			requestsToClose = requestsToClose.Where(s => !string.IsNullOrEmpty(s)).ToArray();

			if (requestsToClose.Length == 0)
			{
				return;
			}
			
			AppModel.MainThread.DispatchOrEnqueue("FacebookManager.CloseRequests", () => 
			{
				try
				{
					var requestsToDelete = string.Join(",", requestsToClose);
					FB.API(VersionPrefix + "/", HttpMethod.DELETE, result =>
					{
						ProcessResponce<Dictionary<string, bool>>(result, "CloseRequests", (success, info, message) =>
						{
							if (!success)
							{
								return;
							}
							
							if (AccountInfo == null || AccountInfo.Requests == null || (AccountInfo.Requests.Data == null))
							{
								return;
							}
							
							// Removes the closed ids from the cached requests only after the
							// server reports success. This stops a later ProcessRequests from
							// handling them again.
							foreach (var requestIdToDelete in requestsToClose)
							{
								AccountInfo.Requests.Data.RemoveAll(r => r.Id == requestIdToDelete);
							}
						});
					}, new Dictionary<string, string>
					{
						{ "ids", requestsToDelete }
					});
				} catch (Exception e)
				{
					Log.Error("Failed to remove requests", e);
				}
			});
		}
		
		public void Clear()
		{
			// Permissions are dropped along with AccountInfo, so HasPermission returns false
			// afterwards.
			AccountInfo = null;
			Friends = null;
			Notes.Clear();
		}

		public void ProcessFbInvitationResult(bool success, FacebookRequestResult result, string message)
		{
			// Nothing is recorded for a failed or cancelled dialog, or when nobody was chosen.
			if (!success || result == null || result.IsCancelled)
			{
				return;
			}
			
			if (result.Recipients != null && result.Recipients.Count > 0)
			{
				AppModel.Settings.Local.SetString(FbLastInvitationDateKey, DateTime.Now.ToBinary().ToString());
				AppModel.Settings.Local.Save();
			}
		}

		/// <summary>
		/// Returns true when no invite time is stored or the stored value does not parse. Otherwise
		/// it returns true only once local time passes the midnight after the last invite. For
		/// example, an invite sent at 15:00 is allowed again just after 00:00 the next day.
		/// </summary>
		public bool CheckInvitationDate()
		{
			var lastInvitationStr = AppModel.Settings.Local.GetString(FbLastInvitationDateKey);
			if (string.IsNullOrEmpty(lastInvitationStr))
			{
				return true;
			}

			long lastInvitation;
			if (!long.TryParse(lastInvitationStr, out lastInvitation))
			{
				Log.WarnFormat("Cannot parse DateTime long from settings\nValue: '{0}'", lastInvitationStr);
				return true;
			}
			
			var allowedDate = DateTime.FromBinary(lastInvitation).AddDays(1).Date;
			return DateTime.Now > allowedDate;
		}

		#endregion
		
		#region Private
		
		private void RequestFriends(Action callback = null)
		{
			// When logged out, or when user_friends is not granted, the method returns without
			// calling back.
			if (!FB.IsLoggedIn)
			{
				return;
			}
			
			Log.Info("Call LoadFriends");
			
			if (Permissions == null || !Permissions.HasPermission(FacebookPermissions.Friends))
			{
				Log.Warn("Unable to load friends. No 'user_friends' permission.");
				return;
			}

			try
			{
				FB.API(VersionPrefix + "/me/friends", HttpMethod.GET, result =>
					{
						ProcessResponce<FacebookNotes>(result, "LoadFriends", (success, info, message) =>
						{
							// Friends and Notes change only when the response parses. The callback
							// runs either way, so the chain continues after a failed load.
							if (info != null)
							{
								Friends = info.Data;
								Notes.Update(info.Data);
							}
							
							if (callback != null)
							{
								callback();
							}
						});
					}, new Dictionary<string, string>
					{
						{ "fields", FriendsFieldsGraph }
					});
			} catch (Exception e)
			{
				Log.Error("Failed to load friends", e);
				if (callback != null)
				{
					callback();
				}
			}
		}

		/// <summary>
		/// Binds the current Facebook credentials to the game account. Success with no DTO error
		/// reports a localized "connected" message through loginCallback. A DTO error means the
		/// Facebook account is bound elsewhere: a message is chosen and passed to connectCallback
		/// only. A command error reports loginCallback(false, null).
		/// </summary>
		private static void ConnectAccountWithFacebook(Action<bool, string> loginCallback, Action<string> connectCallback)
		{
			var facebookCmd = new Assets.Model.Gameplay.Login.ConnectFacebookCmd(AppModel.Social.Facebook.CreateCredentials());
			facebookCmd.IfOk(cmd =>
			{
				if (facebookCmd.Response.Dto.Error == null)
				{
					if (loginCallback != null)
					{
						loginCallback(true, Assets.Model.Common.Localization.Localizer.Instance.Localize("forms-settings-profile-facebookConnected"));
					}
				}
				else
				{
					var guestCredentials = Assets.Model.Gameplay.Login.AuthenticateUtils.GetGuestCredentials();
					var isGuest = AppModel.Settings.AuthServer.Credentials.IsGuest;
										
					// Text choice: a guest gets the loss warning. A non-guest without stored guest
					// credentials gets the plain "bound to other" text. A non-guest with stored
					// guest credentials gets the guest-loss text.
					string connectTypeText = "forms-settings-profile-facebookBoundToOtherWithLoss";

					if (!isGuest)
					{
						connectTypeText = guestCredentials == null
											  ? "forms-settings-profile-facebookBoundToOther"
											  : "forms-settings-profile-facebookBoundToOtherGuestLoss";
					}
					
					if (connectCallback != null)
					{
						connectCallback(Assets.Model.Common.Localization.Localizer.Instance.Localize(connectTypeText));
					}
				}
			}).IfError(cmd =>
			{
				if (loginCallback != null)
				{
					loginCallback(false, null);
				}
			}).Execute();
		}
		
		private void LoadPermissions(Action<bool, string> callback)
		{
			// Before initialization this returns without calling back.
			if (!FB.IsInitialized)
			{
				return;
			}

			Log.Info("Call LoadPermissions");
			
			try
			{
				FB.API(VersionPrefix +  "/me/permissions", HttpMethod.GET, result =>
				    {
						ProcessResponce<FacebookPermissions>(result, "LoadPermissions", (success, permissions, message) =>
						{
							// Stores the permission list even when no account has loaded yet, by
							// creating an empty account to hold it. A failed parse leaves the old
							// permissions in place, but still reports the SDK's success flag.
							if (permissions != null)
							{
								if (AccountInfo == null)
								{
									AccountInfo = new FacebookAccountInfo();
								}
								
								AccountInfo.Permissions = permissions;
							}
							
							if (callback != null)
							{
								callback(success, message);
							}
						});
					}, null);
			} catch (Exception e)
			{
				Log.Error("Failed to load permissions", e);
				if (callback != null)
				{
					callback(false, e.Message);
				}
			}
		}
		
		private void SendRequest(string[] fbRecipients, string title, string message, RequestType request, Action<bool, FacebookRequestResult, string> callback)
		{
			Log.InfoFormat("Call SendRequest [RecipientsCount={0}] [Type={1}]", fbRecipients == null ? "0" : fbRecipients.Length.ToString(), request);
						
			string ogRequest;
			// TryGetValue leaves ogRequest null for types with no entry, and null is then passed
			// on.
			_openGraphRequests.TryGetValue(request, out ogRequest);
			
			string type;
			if (!_requestTypesData.TryGetValue(request, out type))
			{
				type = string.Empty;
			}

			try
			{
				FB.AppRequest (message,
						OGActionType.Send,
						ogRequest,
						fbRecipients,
						type,
						title,
						result =>
						{
							// The parsed result goes straight to the caller's callback, with the
							// request type name as the log label.
							ProcessResponce<FacebookRequestResult>(result, request.ToString(), callback);
						});
			} catch (Exception e)
			{
				Log.Error(string.Format("Failed to send request [Type={0}]", request), e);
				if (callback != null)
				{
					callback(false, null, e.Message);
				}
			}
		}
		
		/// <summary>
		/// Same contract as ProcessApiResponce, but for FBResult. It parses Text instead of
		/// RawResult. For example, no error and unparseable text gives callback(true, null, Error).
		/// </summary>
		private static void ProcessResponce<T>(FBResult result, string actionName, Action<bool, T, string> callback) where T: class 
		{
			T responce = null;
			var isSuccess = true;
			if (!string.IsNullOrEmpty(result.Error))
			{
				Log.WarnFormat("Action [{0}] error: [{1}]", actionName, result.Error);
				isSuccess = false;
			}
			else if (!string.IsNullOrEmpty(result.Text))
			{
				Log.InfoFormat("Action [{0}] successful: [{1}]", actionName, result.Text);
				try
				{
					responce = JsonC.FromJsonStr<T>(result.Text);
				}
				catch (Exception e)
				{
					Log.Error(string.Format("Failed to parse responce [Type={0}]", (typeof(T)).Name), e);
				}
			}
			else
			{
				Log.InfoFormat("Action [{0}] finished with empty response", actionName);
			}
			
			if (callback != null)
			{
				callback(isSuccess, responce, result.Error);
			}
		}
		
		#endregion
		
		#region Nested
		
		/// <summary>
		/// Keys of both request dictionaries. ToString supplies the action name used in logs.
		/// </summary>
		private enum RequestType
		{
			SendResourcesGift,
			SendInvite
		}
		
		#endregion
	}
}
