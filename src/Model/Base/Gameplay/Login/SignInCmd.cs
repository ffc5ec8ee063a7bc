/*
 * Game-server command for sign-in. The first constructor builds the request from social data,
 * friend ids, known static-data hashes and the bundle name, and adds device and advertising info.
 * The second reuses another command's request for a redirect address. Results are consumed by
 * LoginCmd's callbacks, not here.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.Serialization;
using UnityEngine;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Dependencies.Helpers;

namespace Assets.Model.Base.Gameplay.Login {
    public class SignInCmd : GameCmd<SignInDto, SignInResultDto2> {
        #region private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public SignInCmd(UserSocialData socialData, IEnumerable<string> friendIds, string[] knownStaticDataHashes, string bundleName) {
            var dto = new SignInDto {
                UserSocialData = socialData,
                FriendSocialIds = friendIds,
                KnownStaticDataHashes = knownStaticDataHashes,
                BundleName = bundleName
            };
            // When an advertising id is found, UrlParams gets it without hyphens and uppercased,
            // while ClientInfo gets it uppercased with hyphens. For example "ab-12" gives
            // "AID=AB12" and "AB-12".
            string advertisingId = null;
            var advId = DeviceManager.RequestGoogleAdvertisingId();
            if (!string.IsNullOrEmpty(advId))
            {
                dto.UrlParams = "AID=" + advId.Replace("-", null).ToUpper();
                advertisingId = advId.ToUpper();
            }

            // Receives null as the advertising id when none was found.
            dto.ClientInfo = new ClientInfo(AppModel.Settings.Device, advertisingId);
            
            // Logs the literal "null" when no tracking string was set.
            Log.InfoFormat("Tracking string {0}", dto.UrlParams ?? "null");
            
            Init("SignIn2", dto);
        }

        public SignInCmd(SignInCmd cmd, string address) {
            // Passes the earlier command's request DTO, so the redirected call carries the same
            // sign-in data, tracking string included.
            Init("SignIn2", cmd.Request.Dto).SetAddress(address);
        }

        protected override bool OnStarting() {
            Log.InfoFormat("SignIn to {0}", Request.Url);
            return false;
        }

        /// <summary>
        /// Empty because LoginCmd handles the result in its IfOk callback.
        /// </summary>
        protected override void OnOk(SignInResultDto2 result) {}

        protected override void OnError(FaultDto faultDto) {
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}",
                Request.Tag,
                Response.FaultDto.ToString(),
                GameServerConnectionStatus.ErrorsInRaw,
                3);
        }
    }
}
