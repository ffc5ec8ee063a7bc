/*
 * Batch form of the prize request: several rating types are sent together under
 * "Rating.GetPrizes2", and each returned entry updates the prize cache for its own type.
 * OnStarting returns true only when every requested type already has cached prizes, and an empty
 * list of types also returns true. Unlike the single-type command, it does not fill Response.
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
  public class GetRatingsPrizesCmd : GameCmd<RatingType[], List<GetRatingsPrizesCmd.Output>>
  {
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

    private readonly RatingType[] _ratingTypes;
    
    public GetRatingsPrizesCmd(params RatingType[] ratingTypes)
    {
      _ratingTypes = ratingTypes;
      Init("Rating.GetPrizes2", ratingTypes);
    }

    protected override bool OnStarting()
    {
      foreach (var ratingType in _ratingTypes)
      {
        var prizes = AppModel.Ratings.GetPrizes(ratingType);
        if (prizes == null)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// A null list changes nothing. The loop logs the first entry with null prizes and stops there,
    /// so the types before it are updated and the types after it are not.
    /// </summary>
    protected override void OnOk(List<Output> result)
    {
      if (result == null)
      {
        return;
      }

      foreach (var output in result)
      {
        if (output.Prizes == null)
        {
          Log.ErrorFormat("Server not returned prizes for rating [RatingType: {0}]", (int)output.RatingType);
          return;
        }

        AppModel.Ratings.UpdatePrizes(output.RatingType, output.Prizes);
      }
    }
  }
}
