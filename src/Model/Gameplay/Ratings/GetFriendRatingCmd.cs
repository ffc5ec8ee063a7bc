/*
 * Fetches the ratings of the user's friends for one period and tries the cache first. The
 * constructor takes a snapshot of the friend ids. OnStarting answers from the cached tops when all
 * five user rating types hold every friend: it builds filtered tops and passes them to
 * Response.InitFromCache, and otherwise it returns false. OnOk files the server's tops under the
 * requested period.
 */
using System;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Users.Notes;

namespace Assets.Model.Gameplay.Ratings
{
  public class GetFriendRatingCmd : GameCmd<GetFriendRatingCmd.Input, GetFriendRatingCmd.Output>
  {
    public class Input
    {
      [Json("p")]
      public RatingPeriod RatingPeriod;
      [Json("f")]
      public List<long> FriendUserIds;
      public Input()
      {
      }
    }

    public class Output
    {
      [Json("c")]
      public DateTime? ThisWeekRatingTime;
      [Json("l")]
      public DateTime? LastWeekRatingTime;
      [Json("t")]
      public Dictionary<RatingType, RatingTop> Tops;
      public Output()
      {
      }
    }

    public GetFriendRatingCmd(RatingPeriod period)
    {
      using (var readContext = AppModel.ReadUser())
      {
        _period = period;
        // ToList copies the ids while the read context is still open, since the using block
        // disposes the context when the constructor ends.
        _firendUserIds = readContext.KnownUsers.FilterContacts(Misc.KnownUserWrapperReadOnly.ContactsFilter.Friends).ToList();
        Init("Rating.GetFriendRating", new Input
        {
          RatingPeriod = period,
          FriendUserIds = _firendUserIds
        });
      }
    }

    private readonly RatingPeriod _period;
    private readonly List<long> _firendUserIds;
    
    protected override bool OnStarting()
    {
      var ratingTypes = new[]
        {
          RatingType.UserAttacker, 
          RatingType.UserDefender, 
          RatingType.UserRobber,
          RatingType.UserOccupant,
          RatingType.UserRaids
        };

      // A cache hit needs all five tops to be present and each friend to be found in each of them;
      // one friend missing anywhere gives false. With no friends the inner All is true, so any
      // five present tops count as a hit and yield empty tops. Each check scans a top's items once
      // per friend.
      var hasChashItems =
        ratingTypes
        .Select(rating => AppModel.Ratings[_period, rating])
        .All(top => top != null && _firendUserIds.Select(firendUserId => top.Items.Find(i => i.EntityId == firendUserId)).All(ratingItem => ratingItem != null));

      if (hasChashItems)
      {
        var ratingTops = new Dictionary<RatingType, RatingTop>();
        foreach (var ratingType in ratingTypes)
        {
          var ratingTop = AppModel.Ratings[_period, ratingType];
          ratingTops.Add(ratingType, new RatingTop
          { 
            Items = new List<RatingItem>() 
          });
			    
          // Items keep their cached order; only entries whose EntityId is a friend id are copied.
          foreach (var ratingItem in ratingTop.Items)
          {
            if (_firendUserIds.Contains(ratingItem.EntityId))
            {
				    ratingTops[ratingType].Items.Add(ratingItem);
            }
          }
        }

        Response.InitFromCache(new Output
          {
              LastWeekRatingTime = AppModel.Ratings.LastWeekRatingTime,
              ThisWeekRatingTime = AppModel.Ratings.ThisWeekRatingTime,
              Tops = ratingTops
          });
      }
      return hasChashItems;
    }

    protected override void OnOk(Output result)
    {
      AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
      AppModel.Ratings.Update(_period, result.Tops);
    }
  }
}
