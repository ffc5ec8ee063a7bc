/*
 * Base class for tournament rating requests. Subclasses pass a server command name and an Input.
 * On success, OnOk writes the RatingOutput into the app's ratings under the all-time period. OnOk
 * is sealed, so every subclass shares this storing step.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Ratings;
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{

    using Assets.Serialization;

    public abstract class TournamentsRatingsCmd : GameCmd<TournamentsRatingsCmd.Input, RatingOutput>
    {
        protected TournamentsRatingsCmd(string name, Input input)
        {
            this.Init(name, input);
        }

        protected sealed override void OnOk(RatingOutput result)
        {
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        /// <summary>
        /// Fields a subclass leaves unset stay 0 and are still serialized. For example, GroupId is
        /// set only by the group rating request, and none of the requests shown set AllianceId.
        /// </summary>
        public class Input
        {
            [JsonAttribute("i")]
            public int PrototypeId;
            [JsonAttribute("a")]
            public int AllianceId;
            [JsonAttribute("l")]
            public int League;
            [JsonAttribute("c")]
            public int Count;
            [JsonAttribute("g")]
            public int GroupId;
        }
    }
}
