/*
 * Game-server command sent after sign-in; when it succeeds it copies up to three optional parts of
 * the answer into the model. Radar data goes into the user's locations, and rating results and
 * rating prizes go into AppModel.Ratings. All of it runs inside one user edit context, and each
 * part is skipped when absent. Errors are only logged.
 */
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Network.GameServer;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Login {
    public class PostSignInCmd : GameCmd<PostSignInCmd.Output> {
        public PostSignInCmd()
            : base () {
            Init("PostSignIn");
        }

        #region private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        protected override void OnOk(Output result) {
            // A null result changes nothing.
            if (result == null)
                return;

            using (var context = AppModel.EditUser()) {
                if (result.RadarResult != null) {
                    // Passes the current radar level from the sector together with the radar
                    // result.
                    var r = context.Sector.GetRadarLevel();
                    context.Locations.UpdateRadarLocations(r, result.RadarResult);
                }

                if (result.RatingResult != null) {
                    AppModel.Ratings.Update(AppModel.UserId, result.RatingResult);
                }

                // Each prize list is applied under its int key.
                if (result.RatingPrizes != null) {
                    foreach (var item in result.RatingPrizes) {
                        AppModel.Ratings.UpdatePrizes(item.Key, item.Value);
                    }
                }
            }
        }

        protected override void OnError(FaultDto faultDto) {
            // Errors on an explicitly aborted command are not logged.
            if (!ExplicitlyAborted) {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}",
                    Request.Tag,
                    Response.FaultDto.ToString(),
                    GameServerConnectionStatus.ErrorsInRaw,
                    3);
            }
        }

        /// <summary>
        /// Maps the answer's one-letter JSON keys; any key the server leaves out stays null and is
        /// skipped in OnOk.
        /// </summary>
        public class Output {
            [JsonAttribute("m")]
            public MapOutput RadarResult;
            [JsonAttribute("r")]
            public UserRatingsOutput RatingResult;
            [JsonAttribute("p")]
            public Dictionary<int, List<UserPrize>> RatingPrizes;
        }
    }
}
