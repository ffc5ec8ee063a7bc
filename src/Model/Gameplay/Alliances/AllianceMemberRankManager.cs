/*
 * Maps an alliance member rank to the localization key of its display name.
 */
using Assets.Model.Gameplay.Alliances.Data;

namespace Assets.Model.Gameplay.Alliances
{
	public class AllianceMemberRankManager
	{
		/// <summary>
		/// Each of the eleven listed ranks has its own key. Any other value falls through the
		/// switch and yields an empty string rather than an exception.
		/// </summary>
		public string GetRankNameKey(AllianceMemberRankId rank)
		{
			// This starting value is what gets returned when no case matches.
			var rankNameKey = string.Empty;
			switch (rank)
			{
				case AllianceMemberRankId.Leader:
					rankNameKey = "tools-allianceMemberRankManager-leader";
					break;
				case AllianceMemberRankId.Deputy:
					rankNameKey = "tools-allianceMemberRankManager-deputy";
					break;
				case AllianceMemberRankId.Procurator:
					rankNameKey = "tools-allianceMemberRankManager-procurator";
					break;
				case AllianceMemberRankId.Elite:
					rankNameKey = "tools-allianceMemberRankManager-elite";
					break;
				case AllianceMemberRankId.Diplomat:
					rankNameKey = "tools-allianceMemberRankManager-diplomat";
					break;
				case AllianceMemberRankId.Intelligence:
					rankNameKey = "tools-allianceMemberRankManager-intelligence";
					break;
				case AllianceMemberRankId.Attacker:
					rankNameKey = "tools-allianceMemberRankManager-attacker";
					break;
				case AllianceMemberRankId.Defender:
					rankNameKey = "tools-allianceMemberRankManager-defender";
					break;
				case AllianceMemberRankId.Staff:
					rankNameKey = "tools-allianceMemberRankManager-staff";
					break;
				case AllianceMemberRankId.Recruit:
					rankNameKey = "tools-allianceMemberRankManager-recruit";
					break;
				case AllianceMemberRankId.Trainee:
					rankNameKey = "tools-allianceMemberRankManager-trainee";
					break;
			}
			return rankNameKey;
		}
	}
}
