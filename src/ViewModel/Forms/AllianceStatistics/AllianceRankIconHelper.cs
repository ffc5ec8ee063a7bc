/*
 * Maps each alliance rank id to the name of the sprite used for its icon. Lookup is through the
 * dictionary indexer, so any rank id missing from the table throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Forms.AllianceStatistics
{
    public static class AllianceRankIconHelper
    {
        /// <summary>
        /// Invited maps to the "Recruit" sprite, so invited players show the same icon as recruits,
        /// while every other rank uses a sprite with its own name.
        /// </summary>
        public static readonly Dictionary<AllianceMemberRankId, string> RankSprites = new Dictionary<AllianceMemberRankId, string>()
                                                                             {
                                                                                 {AllianceMemberRankId.Leader, "Leader"},
                                                                                 {AllianceMemberRankId.Deputy, "Deputy"},
                                                                                 {AllianceMemberRankId.Procurator, "Procurator"},
                                                                                 {AllianceMemberRankId.Elite, "Elite"},
                                                                                 {AllianceMemberRankId.Diplomat, "Diplomat"},
                                                                                 {AllianceMemberRankId.Attacker, "Attacker"},
                                                                                 {AllianceMemberRankId.Intelligence, "Intelligence"},
                                                                                 {AllianceMemberRankId.Defender, "Defender"},
                                                                                 {AllianceMemberRankId.Staff, "Staff"},
                                                                                 {AllianceMemberRankId.Officer, "Officer"},
                                                                                 {AllianceMemberRankId.Recruit, "Recruit"},
                                                                                 {AllianceMemberRankId.LeaderReserveKernel, "LeaderReserveKernel"},
                                                                                 {AllianceMemberRankId.Trainee, "Trainee"},
                                                                                 {AllianceMemberRankId.Invited, "Recruit"}
                                                                             };
    }
}
