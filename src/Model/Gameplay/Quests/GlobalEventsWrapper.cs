using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Quests
{
    public class GlobalEventsWrapper : GlobalEventsWrapperReadOnly
    {
        public GlobalEventsWrapper(User user)
            : base(user)
        {
        }

        /// <summary>
        /// Must be called before a fresh pass of Cache, because Cache never overwrites a slot that
        /// is already filled.
        /// </summary>
        public void ClearCache()
        {
            GlobalMission = null;
            PvP = null;
            Treasure = null;
            GiftDiscount = null;
        }

        /// <summary>
        /// Only the first state seen for each category is kept; later quests of the same category
        /// are ignored.
        /// </summary>
        public void Cache(Quest quest, QuestState state)
        {
            if (GlobalMission == null && quest.CategoryId == QuestCategoryId.GlobalMission)
            {
                GlobalMission = state;
            }

            if (PvP == null && quest.CategoryId == QuestCategoryId.PvP)
            {
                PvP = state;
            }

            if (Treasure == null && quest.CategoryId == QuestCategoryId.Treasure)
            {
                Treasure = state;
            }

            if (GiftDiscount == null && quest.CategoryId == QuestCategoryId.GiftDiscount)
            {
                GiftDiscount = state;
            }
        }
    }
}
