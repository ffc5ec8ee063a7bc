/*
 * Turns an alliance member rank into its localization key; the class holds no state, so every
 * instance gives the same answer.
 */
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
    public class AllianceMemberRankManager
    {
        /// <summary>
        /// Each of the eleven listed ranks maps to "tools-allianceMemberRankManager-" plus the rank
        /// name in lower case. Any other rank returns string.Empty, so callers must handle an empty
        /// key.
        /// </summary>
        public string GetRankNameKey(AllianceMemberRankId rank)
        {
            var ret = string.Empty;

            switch (rank)
            {
                case AllianceMemberRankId.Leader:
                    ret = "tools-allianceMemberRankManager-leader";
                    break;
                case AllianceMemberRankId.Deputy:
                    ret = "tools-allianceMemberRankManager-deputy";
                    break;
                case AllianceMemberRankId.Procurator:
                    ret = "tools-allianceMemberRankManager-procurator";
                    break;
                case AllianceMemberRankId.Elite:
                    ret = "tools-allianceMemberRankManager-elite";
                    break;
                case AllianceMemberRankId.Diplomat:
                    ret = "tools-allianceMemberRankManager-diplomat";
                    break;
                case AllianceMemberRankId.Intelligence:
                    ret = "tools-allianceMemberRankManager-intelligence";
                    break;
                case AllianceMemberRankId.Attacker:
                    ret = "tools-allianceMemberRankManager-attacker";
                    break;
                case AllianceMemberRankId.Defender:
                    ret = "tools-allianceMemberRankManager-defender";
                    break;
                case AllianceMemberRankId.Staff:
                    ret = "tools-allianceMemberRankManager-staff";
                    break;
                case AllianceMemberRankId.Recruit:
                    ret = "tools-allianceMemberRankManager-recruit";
                    break;
                case AllianceMemberRankId.Trainee:
                    ret = "tools-allianceMemberRankManager-trainee";
                    break;
            }
            
            return ret;
        }
    }
}
