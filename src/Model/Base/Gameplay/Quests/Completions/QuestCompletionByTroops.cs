/*
 * Troops completion detail plus the check run when troops are built. The progress is either the
 * stored counter plus the built count or, when the counter is negative, the user's current troops
 * of the type. Completion needs that total to reach CountRequired.
 */
using System;
using Assets.Model.Base.Gameplay.Troops;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByTroops
	{
		[JsonProperty("i")] public TroopsTypeId TroopsTypeId;

		[JsonProperty("r")] public long CountRequired;

		[JsonProperty("b")] public long CountBuilt;

		[JsonProperty("s")] public bool StrictTypeMatch;
		
		[JsonProperty("d")] public DateTime? Deadline;

		public static void TryComplete(UserEditContext user, TroopsTypeId type, long countBuilt)
		{
			user.Quests.TryCompleteQuestCompletions(completion =>
				{
					var byTroops = completion.ByTroops;
					// Without StrictTypeMatch both types map to their gold form, so regular and
					// gold variants match each other. With it, only the identical type matches.
					if (byTroops == null || GetUnifiedId(byTroops.TroopsTypeId, byTroops.StrictTypeMatch) != GetUnifiedId(type, byTroops.StrictTypeMatch))
					{
						return false;
					}

					var countBuiltCurrent = byTroops.CountBuilt;
					long countBuiltTotal;
					if (countBuiltCurrent < 0)
					{
						// Without strict mode this sums the regular and gold counts of the type.
						var troops = user.Troops.Get();
						countBuiltTotal = !byTroops.StrictTypeMatch
							? troops.Get(type.ToRegular()) + troops.Get(type.ToGold())
							: troops.Get(type);
					}
					else
					{
						// Stores the running total back. For example, CountBuilt 40 plus 15 built
						// gives 55, which completes a requirement of 50.
						countBuiltTotal = byTroops.CountBuilt = countBuiltCurrent + countBuilt;
					}

					return countBuiltTotal >= byTroops.CountRequired;
				});
		}

		private static TroopsTypeId GetUnifiedId(TroopsTypeId type, bool strict)
		{
			return strict ? type : type.ToGold();
		}
	}
}
