/*
 * Defines a quest goal of building a troop type, and checks that goal each time troops are built.
 * TryComplete gives the user's quest list a predicate, which the list runs against its
 * completions. The predicate first matches the built type against the goal's type. It then either
 * adds the build to a stored running count or, when the stored count is negative, reads the user's
 * current troop totals.
 */
using System;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Completions
{
    public class QuestCompletionByTroops
    {
        [Json("i")]
        public TroopsTypeId TroopsTypeId;

        [Json("r")]
        public long CountRequired;

        [Json("b")]
        public long CountBuilt;

        [Json("s")]
        public bool StrictTypeMatch;

        [Json("d")]
        public DateTime? Deadline;

        public static void TryComplete(UserEditContext user, TroopsTypeId type, long countBuilt)
        {
            user.Quests.TryCompleteQuestCompletions(completion =>
                {
                    var troopsCompletion = completion.ByTroops;
                    var count = countBuilt;
                    // Without strict matching, GetUnifiedId turns both sides into their gold form,
                    // so the regular and gold variants of one troop count as the same goal.
                    if (troopsCompletion == null || GetUnifiedId(troopsCompletion.TroopsTypeId, troopsCompletion.StrictTypeMatch) != GetUnifiedId(type,troopsCompletion.StrictTypeMatch))
                    {
                        return false;
                    }
                    // A negative CountBuilt makes the goal judge the troops the user holds now,
                    // not builds counted up over time.
                    if (troopsCompletion.CountBuilt < 0)
                    {
                        if (troopsCompletion.StrictTypeMatch)
                        {
                            var currentTroops = user.Troops.Get();
                            count = currentTroops.Get(type);
                        }
                        else
                        {
                            var currentTroops = user.Troops.Get();
                            count = currentTroops.Get(type.ToRegular())+currentTroops.Get(type.ToGold());
                        }
                    }
                    else
                    {
                        // Example: CountRequired 10 and stored CountBuilt 7. A build of 4 stores
                        // 11, and 11 >= 10 meets the goal.
                        troopsCompletion.CountBuilt += countBuilt;
                        count = troopsCompletion.CountBuilt;
                    }
                    return count >= troopsCompletion.CountRequired;
                });
        }

        private static TroopsTypeId GetUnifiedId(TroopsTypeId type, bool strict)
        {
            return strict ? type : type.ToGold();
        }
    }
}
