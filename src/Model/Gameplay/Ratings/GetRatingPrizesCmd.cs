/*
 * Gets the prizes for one rating type under "Rating.GetPrizes", sending the RatingType itself as
 * the request body. When prizes for that type are already cached, OnStarting fills the response
 * from them and returns true; otherwise it returns false. If the server answers without prizes,
 * the error is logged and the cache stays as it was.
 */
using System.Collections.Generic;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System.Reflection;
using UserPrize = Assets.Model.Base.Gameplay.Common.UserPrize;
namespace Assets.Model.Gameplay.Ratings
{
  public class GetRatingPrizesCmd : GameCmd<RatingType, GetRatingPrizesCmd.Output>
  {
    /// <summary>
    /// A single logger for the class, named after the declaring type found by reflection.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public class Output
    {
      [Json("t")]
      public RatingType RatingType;

      [Json("p")]
      public List<UserPrize> Prizes;

      public Output()
      {
      }
    }

    private readonly RatingType _ratingType;

    public GetRatingPrizesCmd(RatingType ratingType)
    {
      _ratingType = ratingType;
      Init("Rating.GetPrizes", ratingType);
    }

    protected override bool OnStarting()
    {
      var prizes = AppModel.Ratings.GetPrizes(_ratingType);
      if (prizes == null)
      {
        return false;
      }

      Response.InitFromCache(new Output
        {
          Prizes = prizes,
          RatingType = _ratingType
        });
      return true;
    }

    protected override void OnOk(Output output)
    {
      if (output.Prizes == null)
      {
        Log.ErrorFormat("Server not returned prizes for rating [RatingType: {0}]", (int)_ratingType);
        return;
      }

      AppModel.Ratings.UpdatePrizes(_ratingType, output.Prizes);
    }
  }
}
