using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Social.Viber;
using Assets.Dependencies.Social.Viber.Data;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Invitation;

namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    /// <summary>
    /// The player's Viber session through the Viber SDK: login, the account and its friends.
    /// </summary>
    public class ViberManager
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(typeof(ViberManager));

        private readonly List<Action> _afterInit = new List<Action>();
        private bool _inited;

        public readonly ViberNoteManager Notes = new ViberNoteManager();

        public ViberAccountInfo AccountInfo { get; private set; }

        /// <summary>
        /// Viber login is offered unless the server turned it off.
        /// </summary>
        public bool IsAvailableFeature
        {
            get
            {
                var features = AppModel.Settings.Features;
                return features == null || features.ViberLoginEnabled;
            }
        }

        public bool IsInstalled
        {
            get { return ViberPlugin.IsInstalled; }
        }

        public bool IsLoggedIn
        {
            get { return ViberPlugin.IsLoggedIn && AccountInfo != null; }
        }

        /// <summary>
        /// True when the account this device signed in with last is bound to Viber.
        /// </summary>
        public bool IsViberUser
        {
            get
            {
                var user = AppModel.Auth.GetCurrent();
                return user != null && user.ViberCredentials != null;
            }
        }

        public void Init()
        {
            ViberPlugin.Init(() => AppModel.MainThread.DispatchOrEnqueue("ViberManager.Init", () =>
            {
                if (ViberPlugin.IsLoggedIn)
                {
                    AccountInfo = new ViberAccountInfo {Id = ViberPlugin.UserId, Name = ViberPlugin.UserName};
                }

                _inited = true;
                var callbacks = _afterInit.ToArray();
                _afterInit.Clear();
                foreach (var callback in callbacks)
                {
                    callback();
                }
            }));
        }

        /// <summary>
        /// Runs the callback at once after init, else when init completes.
        /// </summary>
        public void PerformAfterInit(Action callback)
        {
            if (_inited)
            {
                callback();
                return;
            }

            _afterInit.Add(callback);
        }

        /// <summary>
        /// The callback gets success and, on failure, the SDK's error text (may be empty).
        /// </summary>
        public void Login(Action<bool, string> callback, bool loadFriends)
        {
            ViberPlugin.Login(ViberPermissions.All, (success, error) => AppModel.MainThread.DispatchOrEnqueue("ViberManager.Login", () =>
            {
                Log.InfoFormat("Viber login: {0} {1}", success, error);
                AccountInfo = success ? new ViberAccountInfo {Id = ViberPlugin.UserId, Name = ViberPlugin.UserName} : null;
                if (success && loadFriends)
                {
                    UpdateFriends();
                }

                if (callback != null)
                {
                    callback(success, error);
                }
            }));
        }

        public void Logout()
        {
            ViberPlugin.Logout();
            AccountInfo = null;
            Notes.Clear();
        }

        public ViberCredentials CreateCredentials()
        {
            if (!IsLoggedIn)
            {
                return null;
            }

            return new ViberCredentials {UserId = AccountInfo.Id, AccessToken = ViberPlugin.AccessToken};
        }

        /// <summary>
        /// Once the account is bound, the friends list is read again so invitations can go out.
        /// </summary>
        public void ProcessInvites()
        {
            if (IsLoggedIn)
            {
                UpdateFriends();
            }
        }

        private void UpdateFriends()
        {
            ViberPlugin.GetFriends(friends => AppModel.MainThread.DispatchOrEnqueue("ViberManager.UpdateFriends", () =>
            {
                using (var user = AppModel.TryReadUser())
                {
                    foreach (var friend in friends)
                    {
                        Notes.Update(new ViberNote {Id = friend.Id, Name = friend.Name, NextInvitationAvaliable = GetNextInvitationTime(user, friend.Id)});
                    }
                }
            }));
        }

        /// <summary>
        /// A friend invited before can be invited again once the invitation timeout has passed.
        /// </summary>
        private static DateTime? GetNextInvitationTime(UserReadContext user, string viberId)
        {
            if (user == null)
            {
                return null;
            }

            var sent = user.Invitation.SentInvitations.FirstOrDefault(i => i.UserSocialId == viberId);
            return sent == null || sent.Date == null ? (DateTime?) null : sent.Date.Value + InvitationWrapperReadOnly.SendInviteToSamePersonTimeout;
        }

        public void Clear()
        {
            Notes.Clear();
        }
    }
}
