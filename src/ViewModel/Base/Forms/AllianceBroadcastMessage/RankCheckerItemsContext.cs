using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Base.Forms.AllianceBroadcastMessage
{
    /// <summary>
    /// The rank table of the broadcast recipients: ranks from Officer down (Officer, Recruit,
    /// Trainee) fill its last rows.
    /// </summary>
    public static class RankCheckerItemsContext
    {
        public const int InvertedRanksWeight = (int)AllianceMemberRankId.Officer;
    }
}
