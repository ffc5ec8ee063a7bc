using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// A tournament's result as the server reports it in a message: the user's and the alliance's
    /// points and how they were rewarded.
    /// </summary>
    public class TournamentMessageInfo
    {
        // Keys chosen in the style of the sibling message keys; no copy shows them.
        [Json("n")] public string Name;
        [Json("u")] public TournamentUserMessageSubType UserMessageSubType;
        [Json("a")] public TournamentAllianceMessageSubType AllianceMessageSubType;
        [Json("p")] public List<TournamentStatisticsItem> UserPointsGathered;
        [Json("ap")] public bool HasAlliancePointsBonus;
        [Json("ar")] public bool HasAllianceRatingBonus;
        [Json("ag")] public long AlliancePointsGathered;
        [Json("au")] public long AllianceUserPointsGathered;
        [Json("s")] public DateTime TournamentStartDate;
        [Json("e")] public DateTime TournamentEndDate;
        [Json("t")] public DateTime? TrialFinishExpectedDate;
    }

    // The numbers of both enums are this build's choice; no copy holds them.
    public enum TournamentUserMessageSubType
    {
        MaxAward = 1,
        NotMaxAward = 2,
        WithoutAward = 3
    }

    public enum TournamentAllianceMessageSubType
    {
        MaxAward = 1,
        NotMaxAward = 2,
        WithoutAward = 3
    }
}
