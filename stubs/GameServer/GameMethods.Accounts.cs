// A stand-in for the game's auth server and the account methods of its game server: accounts, e-mail registration, sign-in links, device tokens, settings and ratings.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics.Commands;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Gifts;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization.Json2;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// The auth server holds accounts: the guest account each new game opens and the e-mail and
    /// password registered to one. No mail is sent: a link the server would mail is made from the
    /// request and handed back.
    /// </summary>
    public sealed partial class GameMethods
    {
        /// <summary>
        /// The methods of the program's AuthCmd family: all are sent to the auth server.
        /// </summary>
        private static readonly HashSet<string> AuthMethods = new HashSet<string>
        {
            "Authenticate", "SetDeviceToken", "GetActionLink", "CreateGlobalUser", "SendConfirmationEmail", "Logoff",
            "ConnectToGlobalId", "GetClustersInfo", "ConnnectToFacebook", "GetSocialIdsForFacebookIds",
            "SetFacebookInviter", "UpdateSocialData", "ConnectToViber", "GetWelcomeScreen", "GetBundlesManifest",
            "LogRequiredBunldesDownload"
        };

        private const int GiftTries = 5;
        private static readonly TimeSpan GiftBlock = TimeSpan.FromHours(1);

        // The first account's user is UserId; each later one takes the next id from here.
        private const long LaterUserIds = 9000;

        private readonly List<Account> _accounts = new List<Account>();
        private readonly Dictionary<string, Func<string, string>> _authCommands = new Dictionary<string, Func<string, string>>();

        private sealed class Account
        {
            public long SocialId;
            public long UserId;
            public string SecurityKey;
            public string AuthKey;
            public string AuthSeed;
            public string Email;
            public string Password;
            public string DeviceToken;
            public User User;
            public long Revision;
            public int WrongGiftCodes;
            public readonly List<TrackRateResultCmd.Input> Rates = new List<TrackRateResultCmd.Input>();
            public readonly List<GuideButtonType> GuideButtons = new List<GuideButtonType>();
        }

        /// <summary>
        /// The push token of the account last heard from (null before one is sent).
        /// </summary>
        public string DeviceToken
        {
            get { lock (_lock) return _account == null ? null : _account.DeviceToken; }
        }

        /// <summary>
        /// The marks the account last heard from gave the application.
        /// </summary>
        public int[] TrackedRates
        {
            get { lock (_lock) return _account == null ? new int[0] : _account.Rates.ConvertAll(r => r.Mark).ToArray(); }
        }

        /// <summary>
        /// The help buttons the account last heard from pressed.
        /// </summary>
        public GuideButtonType[] GuideButtons
        {
            get { lock (_lock) return _account == null ? new GuideButtonType[0] : _account.GuideButtons.ToArray(); }
        }

        partial void RegisterAccounts()
        {
            AuthCommand<AuthenticateCmd.Input, AuthenticateCmd.Output>("Authenticate", Authenticate);
            AuthCommand<SetDeviceTokenAuthCmd.Input, Void>("SetDeviceToken", input =>
            {
                CheckAccount(input.UserCredentials).DeviceToken = input.DeviceToken;
                return null;
            });
            AuthCommand<GetClustersInfoCmd.Input, GetClustersInfoCmd.Output>("GetClustersInfo",
                input => new GetClustersInfoCmd.Output { Clusters = Clusters() });
            AuthCommand<CreateGlobalUserCmd.Input, Void>("CreateGlobalUser", input =>
            {
                var account = CheckAccount(new AuthServerUserCredentials { SocialId = input.SocialId, AuthSecurityKey = input.AuthSecurityKey });
                if (string.IsNullOrEmpty(input.Email) || string.IsNullOrEmpty(input.Password))
                    throw new ServerFault(ErrorCode.EmailOrPasswordEmpty, "E-mail or password is empty");
                if (account.Email != null)
                    throw new ServerFault(ErrorCode.CannotCreateGlobalUser, "The account has an e-mail already");
                if (FindByEmail(input.Email) != null)
                    throw new ServerFault(ErrorCode.EmailAlreadyInUse, "E-mail already in use");
                account.Email = input.Email;
                account.Password = input.Password;
                return null;
            });
            // The device's account is bound to the registered one: the client signs in with its
            // e-mail from then on.
            AuthCommand<ConnectToGlobalIdCmd.Input, Void>("ConnectToGlobalId", input =>
            {
                CheckAccount(input.Credentials);
                GlobalAccount(input.Email, input.Password);
                return null;
            });
            AuthCommand<GetActionLinkCmd.Input, string>("GetActionLink", input =>
            {
                var credentials = input.Credentials;
                bool forgot = input.Action == GetActionLinkCmd.LinkAction.ForgotPassword;
                // With no e-mail to restore (the client sends none), the link opens the page
                // where the user types it.
                if (forgot && (credentials == null || string.IsNullOrEmpty(credentials.Email)))
                    return Link(input.Action.ToString(), null, input.Locale);
                var account = forgot ? FindByEmail(credentials.Email) : CheckAccount(credentials);
                if (account == null || (account.Email == null && input.Action != GetActionLinkCmd.LinkAction.InviteUser))
                    throw new ServerFault(ErrorCode.UserDoesNotHaveGlobalUd, "No e-mail is registered");
                return Link(input.Action.ToString(), account, input.Locale);
            });
            AuthCommand<SendConfirmationEmailCmd.Input, string>("SendConfirmationEmail", input =>
            {
                var account = CheckAccount(input.Credentials);
                if (account.Email == null)
                    throw new ServerFault(ErrorCode.UserDoesNotHaveGlobalUd, "No e-mail is registered");
                return Link("ConfirmEmail", account, input.Locale);
            });
            // The game session ends: the game server takes the old key no more.
            AuthCommand<LogoffCmd.Input, Void>("Logoff", input =>
            {
                CheckAccount(input.Credentials).AuthKey = null;
                return null;
            });

            _commands.Add("Gifts.ApplyCode", ApplyGiftCode);
            // The gift quests the user has opened come with each sign-in.
            _signInParts.Add(result =>
            {
                var states = _user.GameData.QuestData.OpenedStates ?? new List<QuestState>();
                foreach (var gift in _data.GiftCodes ?? new List<ServerData.GiftCode>())
                    if (states.Exists(s => s.QuestId == gift.Quest.Id))
                        result.Quests.Add(gift.Quest);
            });
            GameCommand<SetNotificationSettingsCmd.Input, Void>("UnityNotificationManager.SaveSettings", input =>
            {
                if (_user.GameData.UnityNotificationData == null)
                    _user.GameData.UnityNotificationData = new UnityNotificationData();
                _user.GameData.UnityNotificationData.NotificationSettings = input.Settings;
                return null;
            });
            GameCommand<TrackRateResultCmd.Input, Void>("TrackApplicationRate", input =>
            {
                _account.Rates.Add(input);
                return null;
            });
            GameCommand<GuideButtonType, Void>("TrackGuideButtonClick", button =>
            {
                _account.GuideButtons.Add(button);
                return null;
            });
        }

        /// <summary>
        /// A right code opens its gift quest once for the user; the quest comes with the reply. A
        /// wrong code is refused, and the last of GiftTries wrong codes blocks codes for GiftBlock.
        /// </summary>
        private string ApplyGiftCode(string json)
        {
            var request = Json2.DeserializeStr<RequestDto<string>>(json);
            bool inSync = TakeRequest(request);
            var user = _user.GameData;
            var now = DateTime.UtcNow;
            if (user.GiftData != null && user.GiftData.BlockedTo > now)
                throw new ServerFault(ErrorCode.Generic_ObjectTypeNotFound, "Gift codes are blocked");

            var gift = (_data.GiftCodes ?? new List<ServerData.GiftCode>()).Find(g => string.Equals(g.Code, (request.Value ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            var states = user.QuestData.OpenedStates ?? (user.QuestData.OpenedStates = new List<QuestState>());
            if (gift == null || states.Exists(s => s.QuestId == gift.Quest.Id))
            {
                if (++_account.WrongGiftCodes % GiftTries == 0)
                {
                    user.GiftData = new UserGiftData { BlockedTo = now + GiftBlock };
                    _revision++;
                }
                throw new ServerFault(ErrorCode.Generic_ObjectTypeNotFound, "No such gift code");
            }

            states.Add(new QuestState { QuestId = gift.Quest.Id, PrototypeId = gift.Quest.PrototypeId, StateId = QuestStateId.Opened, TimeOpened = now });
            _revision++;
            var response = new ResponseDto<Void> { Quests = new List<Quest> { gift.Quest } };
            return Json2.SerializeStr(FillResponse(response, inSync, true));
        }

        /// <summary>
        /// An auth server method: its input's JSON in, its output's JSON out.
        /// </summary>
        private void AuthCommand<TIn, TOut>(string method, Func<TIn, TOut> answer)
        {
            _authCommands.Add(method, json => Json2.SerializeStr(answer(Json2.DeserializeStr<TIn>(json))));
        }

        /// <summary>
        /// A new guest account, or (with credentials) the account a device brings as it brings it.
        /// </summary>
        private Account OpenAccount(AuthServerUserCredentials credentials)
        {
            long userId = _accounts.Count == 0 ? UserId : LaterUserIds + _accounts.Count;
            var account = new Account
            {
                UserId = userId,
                SocialId = credentials == null ? 1000000 + userId : credentials.SocialId.Value,
                SecurityKey = credentials == null ? Guid.NewGuid().ToString("N") : credentials.AuthSecurityKey,
                Email = credentials == null || string.IsNullOrEmpty(credentials.Email) ? null : credentials.Email,
                Password = credentials == null ? null : credentials.Password
            };
            while (_accounts.Exists(a => a.SocialId == account.SocialId))
                account.SocialId++;
            _accounts.Add(account);
            return account;
        }

        /// <summary>
        /// The account registered with this e-mail and password (the MD5 the client sends).
        /// </summary>
        private Account GlobalAccount(string email, string password)
        {
            var account = FindByEmail(email);
            if (account == null || account.Password != password)
                throw new ServerFault(ErrorCode.GlobalUserValidationFailed, "Wrong e-mail or password");
            return account;
        }

        private Account FindByEmail(string email)
        {
            return _accounts.Find(a => string.Equals(a.Email, email == null ? null : email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The account a game request comes from: its social id with the key of its last sign-in.
        /// </summary>
        private Account SignedInAccount(Credentials credentials)
        {
            var account = _accounts.Find(a => a.AuthKey != null && SocialIdOf(a) == credentials.UserSocialId && a.AuthKey == credentials.AuthKey);
            if (account == null)
                throw new ServerFault(ErrorCode.WrongUserSecurityKey, "Not authenticated");
            return account;
        }

        /// <summary>
        /// The users of the auth server's accounts (the signed-in one among them).
        /// </summary>
        private IEnumerable<User> AccountUsers()
        {
            return _accounts.Where(a => a.User != null).Select(a => a.User);
        }

        private static string SocialIdOf(Account account)
        {
            return account == null ? null : string.Format(GameServerCredentials.SocialIdFormat, account.SocialId);
        }

        private List<GameCluster> Clusters()
        {
            return new List<GameCluster>
            {
                new GameCluster { Id = ClusterId, Locale = _locale, SegmentAddresses = new List<string> { _address } }
            };
        }

        /// <summary>
        /// The page a mailed link would open, for this action on this account (none: no account
        /// is named).
        /// </summary>
        private string Link(string action, Account account, string locale)
        {
            return string.Format("http://{0}/account?a={1}&i={2}&l={3}&t={4}", _address, action, account == null ? null : (object)account.SocialId,
                Uri.EscapeDataString(locale ?? string.Empty), Guid.NewGuid().ToString("N"));
        }
    }
}
