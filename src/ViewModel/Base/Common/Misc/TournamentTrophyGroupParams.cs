/*
 * Bundles the bonus scales, quest, quest state, scale coefficient and collected points that
 * GetTournamentTrophyParams reads to build each trophy group entry.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Common.Misc
{
	public class TournamentTrophyGroupParams
	{
		public IEnumerable<BonusScale> BonusScales;
		public QuestState QuestState;
		public Quest Quest;
		public double BonusScaleCoeff;
		public long CollectedPoints;
	}
}
