/*
 * Fetches rating tops restricted to the user's friends. When the cache already holds every top
 * with every friend in it, the response is built locally and no request is needed, and OnOk stores
 * server results back into the ratings model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using LsG = System.Collections.Generic;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class GetFriendRatingCmd : GameCmd<GetFriendRatingCmd.Input, GetFriendRatingCmd.Output>
    {
        #region Nested

        #region Input

        public class Input
        {
            [LsJson("p")]
            public RatingPeriod RatingPeriod;

            [LsJson("f")]
            public LsG.List<long> FriendUserIds;
        }

        #endregion // Input

        #region Output

        public class Output
        {
            [LsJson("c")]
            public DateTime? ThisWeekRatingTime;

            [LsJson("l")]
            public DateTime? LastWeekRatingTime;

            [LsJson("t")]
            public LsG.Dictionary<long, RatingTop> Tops;
        }

        #endregion // Output

        #endregion // Nested

        private readonly RatingPeriod _period;
        /// <summary>
        /// Snapshot of friend ids taken at construction, used both in the request and for the cache
        /// check.
        /// </summary>
        private readonly LsG.List<long> _firendUserIds;

        public GetFriendRatingCmd(RatingPeriod period)
        {
            // The user context is read only inside this using block; the friend list is copied out
            // with ToList before it ends.
            using (var userContext = AppModel.ReadUser())
            {
                _period = period;
                _firendUserIds = userContext.KnownUsers.FilterContacts(KnownUserWrapperReadOnly.ContactsFilter.Friends).ToList();
                Init("Rating.GetFriendRating", new Input
                {
                    RatingPeriod = period,
                    FriendUserIds = _firendUserIds
                });
            }
        }

        protected override bool OnStarting()
        {
            // The five user rating types checked in the cache and rebuilt in the local response.
            var ratings = new[] {RatingType.UserAttacker, RatingType.UserDefender, RatingType.UserRobber, RatingType.UserOccupant, RatingType.UserRaids};

            // A missing top is treated as a miss, so the server is asked until every top is
            // cached. With no friends it is true once all tops are cached.
            bool isPresentInCache = ratings
                .Select(rating => AppModel.Ratings[_period, rating])
                .All(top => top != null && _firendUserIds.Select(firendUserId => top.Items.Find(i => i.EntityId == firendUserId)).All(ratingItem => ratingItem != null));


            if (isPresentInCache)
            {
                // Each rebuilt top keeps only entries for friends, in the order they have in the
                // cached top. Tops are keyed by the rating type cast to int, stored as a long key.
                var output = new Output();
                output.Tops = new LsG.Dictionary<long, RatingTop>();
                foreach (var rating in ratings)
                {
                    var top = AppModel.Ratings[_period, rating];
                    if (top == null)
                        continue;
                    output.Tops.Add((int) rating, new RatingTop { Items = new LsG.List<RatingItem>()});
                    foreach (var item in top.Items)
                    {
                        if(_firendUserIds.Contains(item.EntityId))
                            output.Tops[(int) rating].Items.Add(item);
                    }
                }
                output.ThisWeekRatingTime = AppModel.Ratings.ThisWeekRatingTime;
                output.LastWeekRatingTime = AppModel.Ratings.LastWeekRatingTime;

                // The response is filled from cached data instead of the network.
                Response.InitFromCache(output);
            }

            // Returns true only when a cached response was supplied.
            return isPresentInCache;
        }

        protected override void OnOk(Output result)
        {
            AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
            AppModel.Ratings.Update(_period, result.Tops);
        }
    }
}
