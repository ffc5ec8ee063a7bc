/*
 * Asks the server for rating tops for a period, for a given user and entry count, together with
 * the week rating times and user notes. It then applies all of them to the application model.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using LsG = System.Collections.Generic;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class FindUserRatingCmd : GameCmd<FindUserRatingCmd.Input, FindUserRatingCmd.Output>
    {
        #region Nested

        #region Input

        public class Input
        {
            [LsJson("r")]
            public RatingPeriod RatingPeriod;

            [LsJson("u")]
            public long UserId;

            [LsJson("c")]
            public int Count;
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

            [LsJson("u")]
            public LsG.List<UserNote> UserNotes;
        }

        #endregion // Output

        #endregion // Nested

        /// <summary>
        /// Kept so OnOk files the returned tops under the period that was requested.
        /// </summary>
        private readonly RatingPeriod _period;

        public FindUserRatingCmd(RatingPeriod period, long userId, int count)
        {
            _period = period;
            Init("Rating.FindUser", new Input {RatingPeriod = period, UserId = userId, Count = count});
        }

        protected override void OnOk(Output result)
        {
            // Week times, tops for the requested period, and user notes are applied in that order.
            AppModel.Ratings.UpdateTime(result.LastWeekRatingTime, result.ThisWeekRatingTime);
            AppModel.Ratings.Update(_period, result.Tops);
            AppModel.UserNotes.Update(result.UserNotes);
        }
    }
}
