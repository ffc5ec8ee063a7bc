/*
 * Decides whether a battle result can be shown: the player's initial troops must contain a unit
 * whose group id is below 8, and so must either the opponent's initial troops or the opponent's
 * losses.
 */
#region Using Directives

using System.Linq;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using JetBrains.Annotations;

#endregion

namespace Assets.ViewModel.Base.Common.Misc {
	public static class BattleResultHelper {
		public static bool BattleCanBeShown(BattleResult br) {
			var containsMayInitial = br.TroopsInitial != null && !br.TroopsInitial.IsEmpty && IsContainsRobots(br.TroopsInitial);
			
			var containsEnemyTroops =
				(br.OpponentTroopsInitial != null
				&& !br.OpponentTroopsInitial.IsEmpty
				&& IsContainsRobots(br.OpponentTroopsInitial))
				||
				(br.OpponentTroopsLosses != null
				&& !br.OpponentTroopsLosses.IsEmpty
				&& IsContainsRobots(br.OpponentTroopsLosses));

			return containsMayInitial && containsEnemyTroops;
		}
		
		private static bool IsContainsRobots(Troops troops) {
			// Only the first entry whose type group id is below 8 is checked, and it counts only
			// if its count is positive.
			return troops.CountByType.FirstOrDefault(pair =>
				(int)StaticData.GetObjectType(pair.Key).TroopsInfo.GroupId < 8).Value > 0;
		}
	}
}
