// A stand-in for the game's server: the methods it answers and one user's state, in the program's own DTOs.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Login;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Payments;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization.Json2;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// Each method reads its request with Json2 into the program's input class and writes the
    /// program's output class. One account and one user live in memory; every request is answered
    /// under one lock. The methods of each area are registered in its own GameMethods.&lt;Area&gt;.cs.
    /// </summary>
    public sealed partial class GameMethods
    {
        private const int ClusterId = 1;
        private const long UserId = 1;
        private const long RefreshTimeoutMs = 60000;
        private const long RefreshUserNoteTimeoutMs = 300000;
        private const int ChatUsersPerRadioRoom = 100;
        private const int ChatMaxMessagesPerRoom = 50;

        private readonly object _lock = new object();
        private readonly string _address;
        private readonly ServerData _data;
        private readonly Dictionary<string, Func<string, string>> _commands = new Dictionary<string, Func<string, string>>();
        // What each area adds to a sign-in's reply
        private readonly List<Action<SignInResultDto>> _signInParts = new List<Action<SignInResultDto>>();
        // What each area adds to an auto-refresh's reply
        private readonly List<Action<AutoRefreshRequestDto, AutoRefreshResponseDto>> _refreshParts = new List<Action<AutoRefreshRequestDto, AutoRefreshResponseDto>>();

        // The account of the request being answered (the auth server's accounts are in
        // GameMethods.Accounts.cs)
        private Account _account;

        private string _sessionId;
        private string _locale = "en-US";

        public GameMethods(string address, ServerData data)
        {
            _address = address;
            _data = data;

            // The commands the jobs send and the change each makes to the user
            UserCommand<SetAvatarCmd.Input, Void>("SetAvatar", (user, input) =>
            {
                SpendItem(user, BlackMarketItemId.ItemSetAvatar, input.BuyBlackMarketItem);
                user.Sector.Avatar = input.AvatarId;
                return null;
            });
            // The program shows a placeholder name until a full refresh brings the new one.
            UserCommand<SetSectorNameCmd.Input, Void>("SetSectorNameForItem", (user, input) =>
            {
                SpendItem(user, BlackMarketItemId.ItemRenameSector, input.BuyBlackMarketItem);
                user.Sector.Name = input.Name;
                return null;
            }, true);

            RegisterAccounts();
            RegisterCity();
            RegisterMap();
            RegisterSocial();
            RegisterQuests();
            RegisterShop();
            RegisterAlliance();
            RegisterDragonAbilities();
            RegisterBlackMarket();
            RegisterSector();
            RegisterAllianceCity();
            RegisterTowers();
        }

        partial void RegisterAccounts();
        partial void RegisterCity();
        partial void RegisterMap();
        partial void RegisterSocial();
        partial void RegisterQuests();
        partial void RegisterShop();
        partial void RegisterAlliance();
        partial void RegisterDragonAbilities();
        partial void RegisterBlackMarket();
        partial void RegisterSector();
        partial void RegisterAllianceCity();
        partial void RegisterTowers();

        public static bool IsAuthMethod(string method)
        {
            return AuthMethods.Contains(method);
        }

        /// <summary>
        /// The user as the next sign-in loads it (null before the first sign-in).
        /// </summary>
        public UserGameData UserGameData
        {
            get { lock (_lock) return _user == null ? null : _user.GameData; }
        }

        private string SocialIdText
        {
            get { return SocialIdOf(_account); }
        }

        // The game server's user: the user of the account the request came from
        private User _user
        {
            get { return _account == null ? null : _account.User; }
            set { _account.User = value; }
        }

        private long _revision
        {
            get { return _account.Revision; }
            set { _account.Revision = value; }
        }

        #region Auth server

        public string Auth(string method, string json)
        {
            lock (_lock)
            {
                Func<string, string> command;
                if (!_authCommands.TryGetValue(method, out command))
                    throw new ServerFault(ErrorCode.ServerUnknown, "Unknown method " + method);
                return command(json);
            }
        }

        /// <summary>
        /// E-mail and password sign in to the account registered with them; a social id must bring
        /// its security key; no account at all (the first start, a new game) opens a new guest
        /// account. The accounts live in memory only: one that a device brings from an earlier run
        /// of the stand-in is opened again as it is brought.
        /// </summary>
        private AuthenticateCmd.Output Authenticate(AuthenticateCmd.Input input)
        {
            var credentials = input.UserCredentials ?? new AuthServerUserCredentials();
            Account account;
            if (!string.IsNullOrEmpty(credentials.Email))
            {
                account = FindByEmail(credentials.Email) == null && credentials.SocialId != null
                    ? OpenAccount(credentials)
                    : GlobalAccount(credentials.Email, credentials.Password);
            }
            else if (credentials.SocialId != null)
            {
                account = _accounts.Exists(a => a.SocialId == credentials.SocialId) ? CheckAccount(credentials) : OpenAccount(credentials);
            }
            else
            {
                account = OpenAccount(null);
            }

            if (input.DeviceData != null && !string.IsNullOrEmpty(input.DeviceData.PushNotificationsToken))
                account.DeviceToken = input.DeviceData.PushNotificationsToken;
            account.AuthKey = Guid.NewGuid().ToString("N");
            account.AuthSeed = Guid.NewGuid().ToString("N");

            return new AuthenticateCmd.Output
            {
                SocialId = account.SocialId,
                SocialData = new UserSocialData { SocialId = SocialIdOf(account), Locale = input.Locale, IsApproved = true },
                CurrentClusterId = ClusterId,
                Clusters = Clusters(),
                GameAuthKey = account.AuthKey,
                GameAuthSeed = account.AuthSeed,
                AuthSecurityKey = account.SecurityKey
            };
        }

        private Account CheckAccount(AuthServerUserCredentials credentials)
        {
            var account = credentials == null ? null : _accounts.Find(a => a.SocialId == credentials.SocialId);
            if (account == null || credentials.AuthSecurityKey != account.SecurityKey)
                throw new ServerFault(ErrorCode.WrongUserSecurityKey, "Wrong user security key");
            return account;
        }

        #endregion

        #region Game server

        public string Game(string method, string json, Credentials credentials)
        {
            lock (_lock)
            {
                _account = SignedInAccount(credentials);

                if (method == "SignIn2")
                    return Json2.SerializeStr(SignIn(Json2.DeserializeStr<SignInDto>(json)));

                if (_user == null)
                    throw new ServerFault(ErrorCode.UserNotFound, "Not signed in");
                FinishDueUpgrades();

                switch (method)
                {
                    case "PostSignIn":
                        // No battles are fought here: the user's ratings are its places among the
                        // other users (GameMethods.Social.cs).
                        return Json2.SerializeStr(new PostSignInCmd.Output { RatingResult = UserRatingsOf(_user.Id) });
                    case "AutoRefresh":
                    {
                        var request = Json2.DeserializeStr<AutoRefreshRequestDto>(json);
                        bool inSync = TakeRequest(request);
                        var refresh = new AutoRefreshResponseDto();
                        foreach (var part in _refreshParts)
                            part(request, refresh);
                        return Json2.SerializeStr(FillResponse(refresh, inSync, false));
                    }
                    case "SetUserLocale":
                        _locale = _user.GameData.UserGameSettings.LocaleName = Json2.DeserializeStr<string>(json);
                        return Json2.SerializeStr(null);
                }

                Func<string, string> command;
                if (!_commands.TryGetValue(method, out command))
                    throw new ServerFault(ErrorCode.ServerUnknown, "Unknown method " + method);

                return command(json);
            }
        }

        /// <summary>
        /// A new user on the first sign-in; the static data is left out when the client already holds
        /// its hash.
        /// </summary>
        private SignInResultDto2 SignIn(SignInDto input)
        {
            bool isNewUser = _user == null;
            DateTime now = DateTime.UtcNow;

            if (isNewUser)
            {
                var gameData = _data.CreateUserGameData();
                gameData.NormalizationTime = now;
                gameData.CommonData.RegistrationTime = now;
                var socialData = input.UserSocialData ?? new UserSocialData();
                socialData.SocialId = SocialIdText;
                _user = new User(_account.UserId, socialData, gameData);
                _revision = 1;
            }

            _user.GameData.Revision = _revision;
            if (!isNewUser)
                _user.GameData.CommonData.LastSignInTimePrev = _user.GameData.CommonData.LastSignInTime;
            _user.GameData.CommonData.LastSignInTime = now;
            _sessionId = Guid.NewGuid().ToString("N");

            bool staticDataKnown = input.KnownStaticDataHashes != null && input.KnownStaticDataHashes.Contains(_data.StaticHash);

            var result = new SignInResultDto2
            {
                StaticData = staticDataKnown ? null : _data.Static,
                SignInResult = new SignInResultDto
                {
                    ServerAddresses = new List<string> { _address },
                    SegmentId = 0,
                    ContentAddress = _address,
                    SessionId = _sessionId,
                    LocaleName = _locale,
                    StaticDataHash = _data.StaticHash,
                    ServerTime = now,
                    RefreshTimeoutMs = RefreshTimeoutMs,
                    ChatUsersPerRadioRoom = ChatUsersPerRadioRoom,
                    ChatMaxMessagesPerRoom = ChatMaxMessagesPerRoom,
                    AutoRefreshEnabled = true,
                    IsNewUser = isNewUser,
                    FirstSignInToday = isNewUser,
                    RegisteredToday = isNewUser,
                    User = _user,
                    UserFriendIds = new List<long>(),
                    UserNotes = new List<UserNote>(),
                    SignInParameters = _data.SignInParameters ?? new List<string>(),
                    LastGlobalMessages = new List<GlobalMessage>(),
                    LocationNotes = new List<LocationNote>(),
                    AllianceNotes = new List<AllianceNote>(),
                    ResurrectionPrices = new Dictionary<TroopsTypeId, double>(),
                    Quests = new List<Quest>(),
                    UnityProducts = new List<IapProduct>(),
                    LastClientVersion = 0,
                    GameId = 1,
                    ClusterGroup = _locale
                }
            };
            foreach (var part in _signInParts)
                part(result.SignInResult);
            return result;
        }

        /// <summary>
        /// A command on the user: RequestDto&lt;TIn&gt; in, ResponseDto&lt;TOut&gt; out. An edit
        /// moves the revision on; the client that knew the revision before it keeps its own copy of the
        /// change, any other client (or fullRefresh) gets the whole user.
        /// </summary>
        private void UserCommand<TIn, TOut>(string method, Func<UserGameData, TIn, TOut> edit, bool fullRefresh = false)
        {
            _commands.Add(method, json =>
            {
                var request = Json2.DeserializeStr<RequestDto<TIn>>(json);
                bool inSync = TakeRequest(request);
                var response = new ResponseDto<TOut> { Value = edit(_user.GameData, request.Value) };
                _revision++;
                return Json2.SerializeStr(FillResponse(response, inSync, fullRefresh));
            });
        }

        /// <summary>
        /// A command that is not on the user (GameCmd): its input's JSON in, its output's JSON out.
        /// </summary>
        private void GameCommand<TIn, TOut>(string method, Func<TIn, TOut> answer)
        {
            _commands.Add(method, json => Json2.SerializeStr(
                answer(typeof(TIn) == typeof(Void) || string.IsNullOrEmpty(json) ? default(TIn) : Json2.DeserializeStr<TIn>(json))));
        }

        /// <summary>
        /// A price taken from the user's resources; none is something not for sale.
        /// </summary>
        private static void Pay(UserGameData user, Resources price)
        {
            if (price == null)
                throw new ServerFault(ErrorCode.BlackMarket_ItemCannotBeBought, "Not for sale");
            if (!user.Account.Resources.CanSubstract(price))
                throw new ServerFault(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            user.Account.Resources.Substract(price);
        }

        /// <summary>
        /// What the client spends on an item's use: an owned copy, or the item's price when it buys
        /// one.
        /// </summary>
        private void SpendItem(UserGameData user, BlackMarketItemId id, bool buy)
        {
            if (buy)
                Pay(user, MarketItem((int)id).Price);
            else
                TakeItems(user, (int)id, 1, ErrorCode.Sector_NoItemToRenameSector);
        }

        private BlackMarketItem MarketItem(int id)
        {
            var market = _data.Static.BlackMarketData;
            var item = market == null ? null : market.GetType(id);
            if (item == null)
                throw new ServerFault(ErrorCode.BlackMarket_CannotFindItem, "No black market item " + id);
            return item;
        }

        private static List<UserBlackMarketItem> OwnedItems(UserGameData user)
        {
            if (user.BlackMarketData == null)
                user.BlackMarketData = new UserBlackMarketData();
            return user.BlackMarketData.BlackMarketItems ?? (user.BlackMarketData.BlackMarketItems = new List<UserBlackMarketItem>());
        }

        /// <summary>
        /// Uses up owned copies of an item; refused with the given fault when there are fewer.
        /// </summary>
        private static void TakeItems(UserGameData user, int id, int count, ErrorCode missing)
        {
            var items = OwnedItems(user);
            if (count <= 0 || items.Count(i => (int)i.Id == id) < count)
                throw new ServerFault(missing, "No item " + id + " to use");
            for (var i = 0; i < count; i++)
                items.RemoveAt(items.FindIndex(owned => (int)owned.Id == id));
        }

        /// <summary>
        /// What every request carries besides its value; true when the client knows the current
        /// revision.
        /// </summary>
        private bool TakeRequest(RequestDto request)
        {
            if (request.UpdatedSettings != null)
                _user.GameData.UserGameSettings = request.UpdatedSettings;
            FinishDue(_user.GameData);
            if (request.ClickedResourceBuildingIds != null)
                CollectClicked(_user.GameData, request.ClickedResourceBuildingIds);
            // Contacts marked since the last request (a removed one comes with the Removed type)
            if (request.FavoriteUsers != null)
                foreach (var favorite in request.FavoriteUsers)
                    MarkFavoriteUser(favorite);
            TakeQuestsRequest(request);
            // Messages the client has read since the last request (a report opened)
            if (request.MessagesMarkAsReadIds != null)
                foreach (var message in _user.GameData.MessageData.Messages.Where(m => request.MessagesMarkAsReadIds.Contains(m.Header.Id)))
                    message.Header.IsRead = true;

            return request.KnownUserRevision == _revision;
        }

        partial void TakeQuestsRequest(RequestDto request);

        private T FillResponse<T>(T response, bool inSync, bool fullRefresh) where T : ResponseDto
        {
            _user.GameData.Revision = _revision;
            response.ServerTime = DateTime.UtcNow;
            response.RefreshTimeoutMs = RefreshTimeoutMs;
            response.RefreshUserNoteTimeoutMs = RefreshUserNoteTimeoutMs;
            response.UserRevision = _revision;
            // The client that knew the last revision applies its own edit (a partial refresh needs
            // the normalization time); any other gets the whole user.
            if (!inSync || fullRefresh)
                response.UserGameData = _user.GameData;
            else
                response.UserNormalizationTime = _user.GameData.NormalizationTime;
            return response;
        }

        #endregion
    }
}
