namespace Assets.Model.Gameplay.Login
{
    using Assets.Model.Common.Logging;
    using Assets.Dependencies.Logging;
    using Assets.Model.Common.Settings;
    using Dependencies.Helpers;
    using Messages.Data;
    using Network;
    using Network.GameServer;
    using Quests.Data;
    using Serialization;
    using Static;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class SignInCmd : GameCmd<SignInDto, SignInResultDto2>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SignInCmd(
            Users.Data.UserSocialData socialData,
            IEnumerable<string> friendIds,
            string[] knownStaticDataHashes,
            string bundleName)
        {
            var request = new SignInDto
                { UserSocialData = socialData, FriendSocialIds = friendIds, KnownStaticDataHashes = knownStaticDataHashes, BundleName = bundleName };

            string untrackedId = DeviceManager.RequestGoogleAdvertisingId();
            if (!string.IsNullOrEmpty(untrackedId))
            {
                request.UrlParams = string.Format("AID={0}", untrackedId.Replace("-", null).ToUpper());
            }

            request.ClientInfo = new ClientInfo(AppModel.Settings.Device, request.UrlParams);

            Log.InfoFormat("Tracking string {0}", request.UrlParams ?? "null");

            this.Init("SignIn2", request);
        }

        public SignInCmd(SignInCmd cmd, string address)
        {
            this.Init("SignIn2", cmd.Request.Dto).SetAddress(address);
        }

        protected override bool OnStarting()
        {
            Log.InfoFormat("SignIn to {0}", Request.Url);
            return false;
        }

        protected override void OnOk(SignInResultDto2 result)
        {
        }

        protected override void OnError(Model.Network.GameServer.Dto.FaultDto faultDto)
        {
            Log.WarnFormat(
                "{0}: ERROR, FaultDto - {1}\n{2}/{3}",
                Request.Tag,
                Response.FaultDto.ToString(),
                GameServerConnectionStatus.ErrorsInRaw,
                3);
        }
    }

    public class SignInDto
    {
        [Json("s")]
        public Users.Data.UserSocialData UserSocialData;

        [Json("f")]
        public IEnumerable<string> FriendSocialIds;

        [Json("i")]
        public string InvitedByUserSocialId;

        [Json("l")]
        public string UrlParams;

        [Json("h")]
        public string[] KnownStaticDataHashes;

        [Json("bn")]
        public string BundleName;

        [Json("d")]
        public string DeviceType;

        [Json("o")]
        public MobileLoginType LoginType;

        [Json("c")]
        public ClientInfo ClientInfo;
    }

    public class SignInResultDto2
    {
        [Json("l")]
        public SignInResultDto SignInResult;

        [Json("s")]
        public StaticData StaticData;
    }

    public class SignInResultDto
    {
        [Json("r")]
        public string RedirectionSegmentAddress;

        [Json("a")]
        public List<string> ServerAddresses;

        [Json("w")]
        public string ContentAddress;

        [Json("k")]
        public string SessionId;

        [Json("c")]
        public string LocaleName;

        [Json("s")]
        public string StaticDataHash;

        [Json("i")]
        public int SegmentId;

        [Json("t")]
        public DateTime ServerTime;

        [Json("e")]
        public long RefreshTimeoutMs;

        [Json("chu")]
        public int ChatUsersPerRadioRoom;

        [Json("chm")]
        public int ChatMaxMessagesPerRoom;

        [Json("auto")]
        public bool AutoRefreshEnabled;

        [Json("n")]
        public bool IsNewUser;
        
        [Json("g")]
        public bool FirstSignInToday;

        [Json("x")]
        public bool RegisteredToday;

        [Json("u")]
        public Users.User User;

        [Json("f")]
        public List<long> UserFriendIds; 

        [Json("o")]
        public List<Users.Notes.UserNote> UserNotes;

        [Json("z")]
        public List<string> SignInParameters;

        [Json("lm")]
        public List<GlobalMessage> LastGlobalMessages;

        [Json("l")]
        public List<Locations.Notes.LocationNote> LocationNotes;

        [Json("y")]
        public List<Alliances.Notes.AllianceNote> AllianceNotes;

        [Json("rp")]
        public Dictionary<Troops.TroopsTypeId, double> ResurrectionPrices;

        [Json("q")]
        public List<Quest> Quests;

        [Json("up")]
        public List<Payments.IapProduct> UnityProducts;

        [Json("lv")]
        public int LastClientVersion;

        [Json("be")]
        public bool? IsPurchasedPackageForAtLeast20;

        [Json("vl")]
        public bool? VipLevelUp;

        [Json("va")]
        public bool? VipActivated;

        [Json("gi")]
        public int GameId;

        [Json("gc")]
        public string ClusterGroup;

    }
}
