/*
 * Holds a tournament reward as a list of optional items, each an ordered list of point steps that
 * carry a prize, and reports whether any step's prize contains an alliance reward.
 */
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Common.Misc
{
	public class TournamentReward
	{
		public List<Item> OptionalItems;

		public bool ContainAllianceReward()
		{
			if (this.OptionalItems == null) return false;
			foreach (var optinonalItem in this.OptionalItems)
			{
				// Null items or step lists are skipped, so a partly filled reward still gives an
				// answer instead of failing.
				if (optinonalItem == null || optinonalItem.Steps == null) continue;
				foreach (var step in optinonalItem.Steps)
				{
					if (step.Reward != null && step.Reward.ContainAllianceReward())
					{
						return true;
					}
				}
			}
			return false;
		}

		public class Item
		{
			public List<Step> Steps;

			public class Step
			{
				public long Points;
				public Assets.Model.Base.Gameplay.Common.UserPrize Reward;
			}
		}
	}
}
