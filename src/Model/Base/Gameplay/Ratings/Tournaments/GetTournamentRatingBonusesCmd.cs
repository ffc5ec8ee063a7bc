using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    /// <summary>
    /// Loads one tournament's prize tables into AppModel.Ratings, where the rating forms read the
    /// bonuses of a league or group.
    /// </summary>
    public class GetTournamentRatingBonusesCmd : GameCmd<int, GetTournamentRatingBonusesCmd.Output>
    {
        private readonly int _prototypeId;

        public GetTournamentRatingBonusesCmd(int prototypeId)
        {
            _prototypeId = prototypeId;
            Init("Rating.GetTournamentRatingBonuses", prototypeId);
        }

        protected override void OnOk(Output result)
        {
            if (result == null)
                return;
            AppModel.Ratings.UpdateTournamentPrize(_prototypeId,
                new TournamentPrize(result.UserRatingToBonuses, result.AllianceRatingToBonuses,
                                    result.GroupRatingBonuses, result.SuperleagueBonuses));
        }

        /// <summary>
        /// The keys are those of the same tables in the tournament quest.
        /// </summary>
        public class Output
        {
            [Json("lrb")] public List<BonusScale> UserRatingToBonuses;
            [Json("arb")] public List<BonusScale> AllianceRatingToBonuses;
            [Json("grb")] public List<TournamentUserGroup> GroupRatingBonuses;
            [Json("slb")] public BonusScale SuperleagueBonuses;
        }
    }
}
