/*
 * Which tournament multiplier state to display; after the two explicit values the rest number 2 to
 * 9 in order, so None is 9, not 0, and default(TournamentMultiplierDisplayState) is NotInAlliance.
 */
#region using

using UnityEngine;

using Assets.Model.Base.Common;
using Assets.Model.Common;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
  using TMDS = TournamentMultiplierDisplayState;

  public enum TournamentMultiplierDisplayState {
    NotInAlliance = 0,
    TrialPeriod = 1,
    IsActiveAllianceMemberWithMultiplier,
    IsActiveAllianceMemberWithReward,
    NoReward,
    NoMultiplier,
    NoRewardAndMultiplier,
    PersonalBonuses,
    FirstJoinedAllianceAfterStart,
    None
  }
}
