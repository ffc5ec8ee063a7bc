namespace Assets.Model.Gameplay.Login
{
    public class PostSignInCmd : Model.Network.GameServer.GameCmd<PostSignInCmd.Output>
    {
        private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        public PostSignInCmd()
        { 
            this.Init("PostSignIn");
        }

        protected override void OnOk(Output result)
        {
            if (result == null)
            {
                return;
            }

            using (UserEditContext user = AppModel.EditUser())
            {
                if (result.RadarResult != null)
                {
                    int oldRadarLevel = user.Sector.GetRadarLevel();
                    user.Locations.UpdateRadarLocations(oldRadarLevel, result.RadarResult);
                }

                if (result.RatingResult != null)
                {
                    AppModel.Ratings.Update(AppModel.UserId, result.RatingResult);
                }

                if (result.RatingPrizes != null)
                {
                    foreach (var kvp in result.RatingPrizes)
                    {
                        AppModel.Ratings.UpdatePrizes(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        protected override void OnError(Model.Network.GameServer.Dto.FaultDto faultDto)
        {
            if (ExplicitlyAborted == false)
            {
                Log.WarnFormat(
                    "{0}: ERROR, FaultDto - {1}\n{2}/{3}", 
                    Request.Tag, 
                    Response.FaultDto.ToString(), 
                    Model.Network.GameServer.GameServerConnectionStatus.ErrorsInRaw, 
                    3);
            }
        }
        
        public class Output
        {
            [Serialization.Json("m")]
            public Base.Gameplay.Map.MapOutput RadarResult;

            [Serialization.Json("r")]
            public Gameplay.Ratings.UserRatingsOutput RatingResult;

            [Serialization.Json("p")]
            public System.Collections.Generic.Dictionary<Model.Gameplay.Ratings.RatingType, System.Collections.Generic.List<Assets.Model.Base.Gameplay.Common.UserPrize>> RatingPrizes; 
        } 
    }
}
