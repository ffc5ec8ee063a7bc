/*
 * Wraps the Facebook SDK session for the game: it keeps account info, friends and notes, and turns
 * incoming app requests into inviter updates, per-cluster invites and gifts. UpdateFriends loads
 * friends, resolves notes that lack a social id, and then runs ProcessRequests. ProcessRequests
 * handles invites first and gifts second, and closes the requests it consumes. Outgoing gifts go
 * in packs of at most fifty recipients, each pack started from the previous pack's callback.
 * Outgoing invites carry a data string that encodes the cluster and the sender's social id.
 * AccountInfo is shared state: UpdateAccount replaces it, SetPermissions creates it, CloseRequests
 * prunes its request list and Clear drops it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Events;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Stats;
using Assets.Model.Gameplay.Stats.Commands;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using Facebook.Unity;
using Assets.Serialization;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookManager
    {
        #region fields

        /// <summary>
        /// Local settings key holding the time of the last invite that reached a recipient, stored
        /// as DateTime.ToBinary text and read back by CheckInvitationDate.
        /// </summary>
        private const string FbLastInvitationDateKey = "FacebookManager.FbLastInvitationDate";

        /// <summary>
        /// Graph field list for the user profile query; it includes apprequests and permissions,
        /// which feed AccountInfo.Requests and Permissions.
        /// </summary>
        public const string UserFiedsGraph = "id,name,email,first_name,last_name,locale,link,timezone,gender,apprequests,permissions,picture.type(large)";

        private const string FriendsFieldsGraph = "id,name";

        /// <summary>
        /// Start of every invite data string written by SendInvites; ProcessInvites passes it with
        /// the invite marker when selecting invite requests.
        /// </summary>
        private const string SocialInvitePrefix = "i_";

        /// <summary>
        /// Recipient cap per gift request; for example, 120 recipients are sent as packs of 50, 50
        /// and 20.
        /// </summary>
        private const int MaxSendingGifstCount = 50;

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Markers written into request data so gift and invite requests can be told apart on
        /// receipt; keyed by the int value of RequestType.
        /// </summary>
        private readonly Dictionary<int, string> _requestTypesData = new Dictionary<int, string>
        {
            { (int)RequestType.SendResourcesGift, "resGift" },
            { (int)RequestType.SendInvite, "invite" },
        };

        /// <summary>
        /// Open Graph object id per request type; only gifts have one, so SendRequest passes null
        /// for any other type.
        /// </summary>
        private readonly Dictionary<int, string> _openGraphRequests = new Dictionary<int, string>
        {
            { (int)RequestType.SendResourcesGift, BuildSettings.FacebookSendResourcesGiftId }
        };

        #region public

        #region Events

        /// <summary>
        /// Queued by SetLoginState, and only when the login state actually changes.
        /// </summary>
        public readonly EventNoExcept OnLogInOut = new EventNoExcept("FacebookManager.LogInOutEvent");
        public readonly EventNoExcept OnInfoUpdate = new EventNoExcept("FacebookManager.OnInfoUpdateEvent");

        #endregion

        public readonly FacebookNoteManager Notes = new FacebookNoteManager();
        public readonly FacebookTrackingManager TrackingManager = new FacebookTrackingManager();

        public bool CanUse;
        /// <summary>
        /// Cached login flag that CreateCredentials relies on; the other methods here check
        /// FB.IsLoggedIn directly.
        /// </summary>
        public bool IsLoggedIn;

        public FacebookManager()
        {
            // Starts from the SDK state; later changes should go through SetLoginState so that
            // OnLogInOut is raised.
            IsLoggedIn = FB.IsLoggedIn;
        }

        #region properties

        public string UserId
        {
            // Null when the SDK holds no current access token.
            get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public FacebookAccountInfo AccountInfo { get; private set; }

        /// <summary>
        /// Set from the friends Graph response and reset to null by Clear.
        /// </summary>
        public List<FacebookNote> Friends { get; private set; }

        /// <summary>
        /// Rebuilt from scratch on every invite processing pass; it stays null until the first pass
        /// runs.
        /// </summary>
        public List<ViralityInvite> Invites { get; private set; }

        public FacebookPermissions Permissions
        {
            get { return AccountInfo != null ? AccountInfo.Permissions : null; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Repeated calls with the same value change nothing and raise no event.
        /// </summary>
        public void SetLoginState(bool loggedIn)
        {
            if (IsLoggedIn == loggedIn)
            {
                return;
            }

            IsLoggedIn = loggedIn;
            OnLogInOut.Enqueue();
        }

        /// <summary>
        /// A null argument is ignored; an empty AccountInfo is created so permissions can be stored
        /// before the full account arrives.
        /// </summary>
        public void SetPermissions(FacebookPermissions permissions)
        {
            if (permissions == null)
            {
                return;
            }

            if (AccountInfo == null)
            {
                AccountInfo = new FacebookAccountInfo();
            }

            AccountInfo.Permissions = permissions;
        }

        /// <summary>
        /// Returns null when the cached flag says logged out; otherwise it copies the token string
        /// and user id from the SDK's current token.
        /// </summary>
        public FacebookCredentials CreateCredentials()
        {
            if (!IsLoggedIn)
            {
                return null;
            }

            var result = new FacebookCredentials();
            result.AccessToken = AccessToken.CurrentAccessToken.TokenString;
            result.UserId = AccessToken.CurrentAccessToken.UserId;

            return result;
        }

        public bool HasPermission(string key)
        {
            return Permissions != null && Permissions.HasPermission(key);
        }

        /// <summary>
        /// Returns an empty list rather than null when no permissions are known.
        /// </summary>
        public List<string> GetPermissinsList()
        {
            return Permissions != null ? Permissions.GetPermissionsList() : new List<string>();
        }

        /// <summary>
        /// Replaces AccountInfo as a whole, so permissions stored earlier by SetPermissions are
        /// replaced by those in info.
        /// </summary>
        public void UpdateAccount(FacebookAccountInfo info)
        {
            AccountInfo = info;
            Notes.Update(info);
        }

        /// <summary>
        /// The continuation runs only if RequestFriends actually gets a response or throws; it
        /// returns silently when logged out or without user_friends. Notes with an empty SocialId
        /// are resolved first through GetFacebookUsersCmd. Only when that command succeeds do
        /// requests get processed and friends get sent, so ProcessGifts sees the social ids.
        /// RequestFacebookBusinessIdsCmd is started at once in both branches without waiting.
        /// </summary>
        public void UpdateFriends()
        {
            RequestFriends(() =>
            {
                if (!AppViewModel.Facebook.IsConnected)
                {
                    return;
                }

                List<long> fbUsersToLoad = Notes
                    .Get(note => string.IsNullOrEmpty(note.SocialId))
                    .Select(note => note.Id)
                    .ToList();

                if (fbUsersToLoad.Count > 0)
                {
                    new GetFacebookUsersCmd(fbUsersToLoad)
                        .IfOk(cmd =>
                        {
                            ProcessRequests();
                            new SendFacebookFriendsCmd().Execute();
                        })
                        .Execute();
                }
                else
                {
                    ProcessRequests();
                    new SendFacebookFriendsCmd().Execute();
                }

                new RequestFacebookBusinessIdsCmd().Execute();
            });
        }

        /// <summary>
        /// Needs an active AppModel and a loaded request list. Invites run before gifts, so the
        /// inviter chosen there is removed before the remaining invites are grouped.
        /// </summary>
        private void ProcessRequests()
        {
            if (!AppModel.IsActive)
            {
                return;
            }

            if (AccountInfo == null || AccountInfo.Requests == null)
            {
                return;
            }

            ProcessInvites();

            ProcessGifts();
        }

        /// <summary>
        /// isUserSocial is true when the stored InviterSocialId is empty. Only then is an inviter
        /// picked: the newest invite from the current cluster, or one whose data has no parsable
        /// cluster. Its sender is set as inviter, and the request is closed once that command
        /// succeeds. All remaining invites then go through the list overload.
        /// </summary>
        private void ProcessInvites()
        {
            List<FacebookRequest> invites = AccountInfo.Requests.GetByContainsData(_requestTypesData[(int)RequestType.SendInvite], SocialInvitePrefix);

            var isUserSocial = false;
            using (var user = AppModel.ReadUser())
            {
                isUserSocial = string.IsNullOrEmpty(user.RawGameData.CommonData.InviterSocialId);
            }

            if (isUserSocial)
            {
                FacebookRequest invite = null;
                foreach (var request in invites)
                {
                    int clusterId;
                    // A parsable cluster id that differs from the current cluster disqualifies the
                    // request; requests without parsable cluster data remain candidates.
                    if (TryGetInviteClusterId(request, out clusterId)
                        && clusterId != AppModel.Settings.GameServer.Cluster.Id)
                    {
                        continue;
                    }

                    if (invite == null)
                    {
                        invite = request;
                        continue;
                    }

                    // A strict comparison keeps the earlier-seen request when two creation times
                    // are equal.
                    if (request.CreationTime > invite.CreationTime)
                    {
                        invite = request;
                    }
                }

                // The chosen request is removed from the list before the overload runs, so it is
                // neither closed there nor turned into a ViralityInvite. If SetFacebookInviterCmd
                // fails, the request stays open.
                if (invite != null && invite.From != null)
                {
                    invites.Remove(invite);
                    new SetFacebookInviterCmd(invite.From.Id.ToString(CultureInfo.InvariantCulture))
                        .IfOk(cmd => CloseRequests(new[] {invite.Id}))
                        .Execute();
                }
            }

            ProcessInvites(invites);
        }

        /// <summary>
        /// Keeps one invite per cluster on which the user has no account yet, choosing the newest
        /// one, and closes every other request in the list with a single CloseRequests call.
        /// </summary>
        private void ProcessInvites(List<FacebookRequest> invites)
        {
            List<int> userExistClusterIds = AppModel.Auth.GetUserClusterIds();

            // First pass: requests without cluster info, or for a cluster the user already has,
            // are marked for closing.
            var requestIdsToClose = new HashSet<string>(invites
                .Where(request =>
                {
                    int clusterId;
                    bool hasClusterInfo = TryGetInviteClusterId(request, out clusterId);

                    return !hasClusterInfo || userExistClusterIds.Contains(clusterId);
                })
                .Select(request => request.Id));

            var invitesToProcess = new Dictionary<int, FacebookRequest>();
            foreach (var invite in invites)
            {
                if (requestIdsToClose.Contains(invite.Id))
                {
                    continue;
                }

                int clusterId;
                if (!TryGetInviteClusterId(invite, out clusterId))
                {
                    requestIdsToClose.Add(invite.Id);

                    continue;
                }

                FacebookRequest old;
                if (!invitesToProcess.TryGetValue(clusterId, out old))
                {
                    invitesToProcess.Add(clusterId, invite);

                    continue;
                }

                // For example, two invites for cluster 3 created at t1 < t2: the t1 one is kept
                // first, then t2 replaces it and t1 is closed. An equal or older later arrival is
                // closed instead.
                if (old.CreationTime >= invite.CreationTime)
                {
                    requestIdsToClose.Add(invite.Id);

                    continue;
                }

                invitesToProcess[clusterId] = invite;
                requestIdsToClose.Add(old.Id);
            }

            // Each kept invite becomes a ViralityInvite tagged with its cluster id.
            Invites = new List<ViralityInvite>();
            foreach (var inviteInfo in invitesToProcess)
            {
                Invites.Add(new ViralityInvite(inviteInfo.Value, inviteInfo.Key));
            }

            CloseRequests(requestIdsToClose.ToArray());
        }

        /// <summary>
        /// Invite data must split on '_' into exactly four parts, as SendInvites builds it: with
        /// cluster 5 and social id 123, "i_5_123_invite" gives parts i, 5, 123, invite, and the
        /// cluster is the second part. Any other part count, or a non-numeric cluster, yields false
        /// and a cluster id of 0.
        /// </summary>
        private static bool TryGetInviteClusterId(FacebookRequest request, out int clusterId)
        {
            clusterId = 0;

            var dataParts = request.Data.Split('_');
            if (dataParts.Length != 4)
            {
                return false;
            }

            var clusterData = dataParts[1];
            return int.TryParse(clusterData, out clusterId);
        }

        /// <summary>
        /// Gift data must split into exactly three parts, as SendRequest builds it: "resGift_123_5"
        /// yields cluster 5 from the last part. A gift sent without a sender social id carries only
        /// the marker and fails here.
        /// </summary>
        private static bool TryGetGiftsClusterId(FacebookRequest request, out int clusterId)
        {
            clusterId = 0;

            var dataParts = request.Data.Split('_');
            if (dataParts.Length != 3)
            {
                return false;
            }

            var clusterData = dataParts[dataParts.Length - 1];
            return int.TryParse(clusterData, out clusterId);
        }

        private void ProcessGifts()
        {
            var gifts = AccountInfo.Requests.GetByContainsData(_requestTypesData[(int)RequestType.SendResourcesGift]);
            if (gifts.Count == 0)
            {
                return;
            }

            List<ClientGiftRequest> currentClusterGifts = gifts
                .Where(request =>
                {
                // Requests without a sender or without data are dropped before any parsing.
                if (request.From == null
                    || request.Data == null)
                {
                    return false;
                }

                int clusterId;
                if (TryGetGiftsClusterId(request, out clusterId))
                {
                    // A parsed 0 is compared as 1, so gifts tagged with cluster 0 are accepted on
                    // cluster 1.
                    if (clusterId == 0)
                    {
                        clusterId++;
                    }
                    return clusterId == AppModel.Settings.GameServer.Cluster.Id;
                }
                else
                {
                    return false;
                }
            })
                .Select(r =>
                {
                    // The sender is looked up in Notes by Facebook id; an unknown sender yields a
                    // null entry instead of a gift request.
                    var note = Notes[r.From.Id];
                    if (note == null)
                    {
                        return null;
                    }

                    var res = new ClientGiftRequest();
                    res.RequestId = r.Id;
                    res.CreatedTime = r.CreationTimeStr;
                    res.From = note.Id.ToString(CultureInfo.InvariantCulture);
                    res.FromSocialId = note.SocialId;

                    return res;
                })
                .ToList();

            // InitializeGiftsCmd runs only when at least one entry was produced.
            if (currentClusterGifts.Count > 0)
            {
                new InitializeGiftsCmd(currentClusterGifts).Execute();
            }
        }

        /// <summary>
        /// Returns without calling the callback when the SDK is logged out.
        /// </summary>
        public void SendResourcesGift(string[] fbRecipients, Action<bool, FacebookRequestResult, string> callback)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }
            SendPackOfGifts(0, fbRecipients, callback);
        }

        /// <summary>
        /// Sends the slice starting at startIndex. The last pack receives the caller's callback
        /// directly. Earlier packs get a wrapper that starts the next pack only after a successful,
        /// not cancelled result, and then reports the pack result to the caller. So with 120
        /// recipients the callback can fire up to three times, and cancelling the second pack stops
        /// the third.
        /// </summary>
        private void SendPackOfGifts(int startIndex, string[] fbRecipients, Action<bool, FacebookRequestResult, string> callback)
        {
            // Zero or less means the index has reached the end, or the array is empty; then
            // nothing is sent and the callback is not called.
            int count = Math.Min(MaxSendingGifstCount, fbRecipients.Length - startIndex);
            if (count <= 0)
            {
                return;
            }

            var packOfRecipients = new string[count];
            Array.Copy(fbRecipients, startIndex, packOfRecipients, 0, count);
            SendRequest(packOfRecipients, Localizer.Instance.Localize("common-facebook-resourcesGiftTitle"), Localizer.Instance.Localize("common-facebook-resourcesGiftMessage"), RequestType.SendResourcesGift,
                startIndex + count >= fbRecipients.Length ? callback : (success, result, error) =>
                {
                    if(success && result!=null && ! result.IsCancelled)
                    {
                        SendPackOfGifts(startIndex + count, fbRecipients, callback);
                    }
                    if (callback != null)
                    {
                        callback(success, result, error);
                    }
                });
        }

        /// <summary>
        /// Recipients may be null, which is logged as 0. A logged-out SDK returns without a
        /// callback, while a missing social id reports failure through the callback with no result
        /// and no message.
        /// </summary>
        public void SendInvites(string[] fbRecipients = null, Action<bool,FacebookRequestResult,string> callback = null)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            Log.InfoFormat("Call LoadFriends with [RecipientsCount={0}]", fbRecipients == null ? 0 : fbRecipients.Length);

            // The invite marker is read from _requestTypesData, not from the Open Graph table; an
            // absent marker leaves only three data parts.
            string requestOpenGraphType;
            if (!_requestTypesData.TryGetValue((int)RequestType.SendInvite, out requestOpenGraphType))
            {
                requestOpenGraphType = string.Empty;
            }

            long? socialId = null;
            if (AppModel.IsActive)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    socialId = GameServerCredentials.TryGetSocialIdFromString(user.RawSocialData.SocialId);
                }
            }
            
            if (!socialId.HasValue)
            {
                Log.Error("User social id == null");

                if (callback != null)
                {
                    callback(false, null, null);
                }

                return;
            }

            // With cluster 5 and social id 123 this gives "i_5_123", and the marker makes it
            // "i_5_123_invite", the four-part form TryGetInviteClusterId expects.
            var postData = string.Format("{0}{1}_{2}", SocialInvitePrefix, AppModel.Settings.GameServer.Cluster.Id, socialId.Value);
            if (!string.IsNullOrEmpty(requestOpenGraphType))
            {
                postData += "_" + requestOpenGraphType;
            }

            try
            {
                FB.AppRequest(
                    Localizer.Instance.Localize("common-facebook-inviteFriendsMessage"),
                    to: fbRecipients,
                    data: postData,
                    title: Localizer.Instance.Localize("common-facebook-inviteFriendsTitle"),
                    callback: delegate(IAppRequestResult result)
                    {
                        // The invitation date and quest progress are recorded before the caller's
                        // callback sees the result.
                        ProcessAppRequestResponce(result, RequestType.SendInvite.ToString(),
                            (success, requestResult, message) =>
                            {
                                ProcessFbInvitationResult(success, requestResult, message);
                                if (callback != null)
                                {
                                    callback(success, requestResult, message);
                                }
                            });
                    });
            }
            catch (Exception e)
            {
                Log.Error("Failed to show InviteFriends window", e);

                if (callback != null)
                {
                    callback(false, null, e.Message);
                }
            }
        }

        /// <summary>
        /// Deletes all given requests in one Graph DELETE on "/" with a comma-separated ids
        /// parameter, run through the main-thread dispatcher. Null and empty ids are dropped first;
        /// the logged count is taken before that filter.
        /// </summary>
        public void CloseRequests(string[] requestsToClose)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            Log.InfoFormat("Call CloseRequests for {0} requests", requestsToClose == null ? 0 : requestsToClose.Length);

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
                    var ids = string.Join(",", requestsToClose);
                    FB.API("/", HttpMethod.DELETE, result =>
                    {
                        ProcessApiResponce<Dictionary<string, bool>>(result, "CloseRequests", (success, info, message) =>
                        {
                            // Local copies are pruned only after the server reports success, so a
                            // failed delete leaves them visible to later processing.
                            if (!success)
                            {
                                return;
                            }

                            if (AccountInfo == null 
                                || AccountInfo.Requests == null
                                || AccountInfo.Requests.Data == null)
                            {
                                return;
                            }

                            // Removes every local request whose id matches any closed id, so the
                            // next ProcessRequests pass does not see them again.
                            foreach (var requestIdToDelete in requestsToClose)
                            {
                                AccountInfo.Requests.Data.RemoveAll(r => r.Id == requestIdToDelete);
                            }
                        });
                    }, new Dictionary<string, string>
                    {
                        {"ids", ids}
                    });
                }
                catch (Exception e)
                {
                    Log.Error("Failed to remove requests", e);
                }
            });
        }

        /// <summary>
        /// Drops account data, friends and notes; IsLoggedIn and Invites are left as they are.
        /// </summary>
        public void Clear()
        {
            AccountInfo = null;
            Friends = null;
            Notes.Clear();
        }

        /// <summary>
        /// Acts only on a successful, not cancelled result with at least one recipient. It saves
        /// the current local time under FbLastInvitationDateKey and tries to complete the
        /// send-invitation quest.
        /// </summary>
        public void ProcessFbInvitationResult(bool success, FacebookRequestResult result, string message)
        {
            if (!success || result == null || result.IsCancelled)
            {
                return;
            }

            if (result.Recipients != null && result.Recipients.Count > 0)
            {
                AppModel.Settings.Local.SetString(FbLastInvitationDateKey, DateTime.Now.ToBinary().ToString());
                AppModel.Settings.Local.Save();
                using (var user = AppModel.ReadUser())
                {
                    QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.SendFbInvitation, 0);
                }
            }
        }

        /// <summary>
        /// Returns true when no date is stored or the stored text is not a number; otherwise only
        /// after midnight following the stored day. For example, an invite at 15:00 allows the next
        /// one once the clock passes the following midnight.
        /// </summary>
        public bool CheckInvitationDate()
        {
            var stringValue = AppModel.Settings.Local.GetString(FbLastInvitationDateKey);
            if (string.IsNullOrEmpty(stringValue))
            {
                return true;
            }

            long binaryDate;
            if (!long.TryParse(stringValue, out binaryDate))
            {
                Log.WarnFormat("Cannot parse DateTime long from settings\nValue: '{0}'", stringValue);
                return true;
            }

            // AddDays(1).Date truncates to midnight, so the wait depends on the calendar day, not
            // on 24 hours elapsed.
            var date = DateTime.FromBinary(binaryDate);
            var nextDay = date.AddDays(1).Date;

            return DateTime.Now > nextDay;
        }

        /// <summary>
        /// Returns silently when logged out or when sharing is disabled in features. The UI is
        /// blocked while sharing, and an unblock step is added to the share callback.
        /// </summary>
        public void Share(IShareAction shareAction)
        {
            if (!FB.IsLoggedIn || !AppModel.Settings.Features.FbSharingEnabled)
            {
                return;
            }

            shareAction.Callback += () => AppViewModel.WaitingView.SetWaitingView( UserEditState.Unblocked );

            var action = shareAction.GetShareAction();

            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            // If any required permission is missing, a FacebookLoginCmd requests them before the
            // action runs; otherwise the action runs at once.
            if (shareAction.RequiredPermissions.Any(p => !HasPermission(p)))
            {
                new FacebookLoginCmd(shareAction.RequiredPermissions, true)
                    .IfOk(cmd =>
                    {
                        // Adds the newly granted permissions to the local set so later
                        // HasPermission checks pass without a reload.
                        AccountInfo.Permissions.Append(shareAction.RequiredPermissions);
                        action();
                    })
                    .IfError(cmd =>
                    {
                        // On failure the UI is unblocked here, and a message box is shown only
                        // when the command carries error text.
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                        if (!string.IsNullOrEmpty(cmd.Dto))
                        {
                            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("fbShare-permissions-haveNotRequiredPermissions"),
                                DialogResult.Ok,
                                false, null, null, null, false,
                                ButtonColor.Red);
                            Log.ErrorFormat("Receiving permission completed with error: {0}", cmd.Dto);
                        }
                    })
                    .Execute();
            }
            else
            {
                action();
            }
        }

        #endregion

        #endregion

        #region private

        /// <summary>
        /// Returns without invoking the callback when logged out or without user_friends. Otherwise
        /// the callback runs after any response, even an error, or after a synchronous exception.
        /// Only a single page of up to 1000 friends is requested.
        /// </summary>
        private void RequestFriends(Action callback = null)
        {
            if (!FB.IsLoggedIn)
            {
                return;
            }

            Log.Info("Call LoadFriends");

            if (Permissions == null || !Permissions.HasPermission("user_friends"))
            {
                Log.Warn("Unable to load friends. No 'user_friends' permission.");
                return;
            }

            try
            {
                FB.API("/me/friends?limit=1000", HttpMethod.GET, delegate(IGraphResult result)
                {
                    ProcessApiResponce<FacebookNotes>(result, "LoadFriends", (success, info, message) =>
                    {
                        // info is null on error or on parse failure; in that case Friends and
                        // Notes keep their previous contents.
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
                    {"fields", FriendsFieldsGraph}
                });
            }
            catch (Exception e)
            {
                Log.Error("Failed to load friends", e);

                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Builds the request data from the type marker. For gifts it appends the sender's social
        /// id and the current cluster, e.g. "resGift_123_5" for id 123 on cluster 5. An empty
        /// social id leaves just the marker.
        /// </summary>
        private void SendRequest(string[] fbRecipients, string title, string message, RequestType request, Action<bool, FacebookRequestResult, string> callback)
        {
            Log.InfoFormat("Call SendRequest [RecipientsCount={0}] [Type={1}]",
                           fbRecipients != null ? fbRecipients.Length.ToString() : "0",
                           request);

            string requestOpenGraphType;
            _openGraphRequests.TryGetValue((int)request, out requestOpenGraphType);// for now Open Graph Requests support only presents;

            string postData;
            if (!_requestTypesData.TryGetValue((int) request, out postData))
            {
                postData = string.Empty;
            }

            if (postData != string.Empty && request == RequestType.SendResourcesGift)
            {
                string fbUserId;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    fbUserId = user.RawSocialData.SocialId;
                }

                if (!string.IsNullOrEmpty(fbUserId))
                {
                    postData = string.Format("{0}_{1}_{2}", postData, fbUserId, AppModel.Settings.GameServer.Cluster.Id);
                }
            }

            try
            {
                FB.AppRequest(
                    message,
                    OGActionType.SEND,
                    requestOpenGraphType,
                    fbRecipients,
                    data: postData,
                    title: title,
                    callback: delegate(IAppRequestResult result)
                    {
                        // The request type name doubles as the action name in log lines.
                        ProcessAppRequestResponce(result, request.ToString(), callback);
                    });

            }
            catch (Exception e)
            {
                // Exceptions raised while opening the dialog are reported to the callback as a
                // failure with their message.
                Log.Error(string.Format("Failed to send request [Type={0}]", request), e);
                if (callback != null)
                {
                    callback(false, null, e.Message);
                }
            }
        }

        /// <summary>
        /// Success is false only when the result carries an error. A response that fails to parse,
        /// or an empty one, still reports success, with null info. The callback, if given, is
        /// always invoked with the result's error text.
        /// </summary>
        public static void ProcessApiResponce<T>(IGraphResult result, string actionName, Action<bool, T, string> callback) where T : class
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

        /// <summary>
        /// Same success rule as ProcessApiResponce. info is created only for a non-empty raw
        /// result; RequestId stays 0 when the id is not numeric. If a recipient id fails to parse,
        /// info is still passed on with IsCancelled set and Recipients left unset.
        /// </summary>
        private static void ProcessAppRequestResponce(IAppRequestResult result, string actionName, Action<bool, FacebookRequestResult, string> callback)
        {
            FacebookRequestResult info = null;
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
                    info = new FacebookRequestResult {IsCancelled = result.Cancelled};
                    long.TryParse(result.RequestID, out info.RequestId);
                    // Recipients come from the To list when it has entries, otherwise from the
                    // values of the result dictionary.
                    if (result.To != null && result.To.Any())
                    {
                        info.Recipients = result.To.Select(item => long.Parse(item)).ToList();
                    }
                    else
                    {
                        info.Recipients = TryParseRecipients(result.ResultDictionary);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof(FacebookRequestResult).Name), e);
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

        /// <summary>
        /// Collects, in enumeration order, every dictionary value whose text parses as a long.
        /// Returns null for a null or empty dictionary, or when no value parses.
        /// </summary>
        private static List<long> TryParseRecipients(IDictionary<string, object> dictionary)
        {
            List<long> res = null;
            if (dictionary == null || dictionary.Count == 0)
            {
                return null;
            }

            foreach (var pair in dictionary)
            {
                long recipient;
                if (!long.TryParse(pair.Value.ToString(), out recipient))
                {
                }
                else if (res == null)
                {
                    res = new List<long> { recipient };
                }
                else
                {
                    res.Add(recipient);
                }
            }

            return res;
        }
        #endregion

        /// <summary>
        /// Always returns true; it does not consult the CanUse field.
        /// </summary>
        public bool CanUseFacebook()
        {
            return true;
        }

        /// <summary>
        /// Values are cast to int as dictionary keys, and their names serve as action names in log
        /// lines.
        /// </summary>
        private enum RequestType
        {
            SendResourcesGift,
            SendInvite,
        }
    }
}
