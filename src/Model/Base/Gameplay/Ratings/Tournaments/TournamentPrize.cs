/*
 * Holds one tournament's prize tables: bonus scales keyed to user rating and to alliance rating,
 * per-group entries, and a single superleague scale. The constructor stores the passed references
 * as they are, null included, and the setters are private, so the instance only changes through
 * those shared objects.
 */
namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    using Assets.Model.Base.Gameplay.Quests;
    using Assets.Model.Base.Gameplay.Quests.Data;

    using System.Collections.Generic;

    public class TournamentPrize
    {
        public TournamentPrize(
            List<BonusScale> user, 
            List<BonusScale> alliance, 
            List<TournamentUserGroup> group, 
            BonusScale super)
        {
            this.UserRatingToBonuses = user;
            this.AllianceRatingToBonuses = alliance;
            this.GroupRatingBonuses = group;
            this.SuperleagueBonuses = super;
        }

        public List<BonusScale> UserRatingToBonuses { get; private set; }

        public List<BonusScale> AllianceRatingToBonuses { get; private set; }

        public List<TournamentUserGroup> GroupRatingBonuses { get; private set; }

        public BonusScale SuperleagueBonuses { get; private set; }
    }
}
