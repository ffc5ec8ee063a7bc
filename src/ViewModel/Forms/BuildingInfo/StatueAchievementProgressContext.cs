/*
 * Shows how far a statue's achievement quest has progressed: a stats counter measured against its
 * required value, given as text and as a value, and hidden once the quest is completed. Set binds
 * a user reference to the quest state. Subscribe listens to the user's QuestStateChanged for that
 * quest, but only when the quest has completions. Refresh recomputes visibility and progress from
 * the stats condition of the first completion.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.BuildingInfo {
    public class StatueAchievementProgressContext : RefreshableContext {
        #region Child objects

        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly BoolProperty ProgressVisibility = new BoolProperty();
        
        #endregion

        private UserRef<QuestState> _achievementRef;
       
        public StatueAchievementProgressContext() 
        {
            
        }

        public void Set(UserReadContext user, QuestState questState) 
        {
            _achievementRef = new UserRef<QuestState>(user, questState);
            // The time left is reset to 0 on each Set, and nothing else here changes it.
            ProgressTimeLeft.Set(0);
        }

        protected override void Subscribe(UserReadContext user) 
        {
            QuestState achievement = _achievementRef.Get(user);
            if (achievement == null || achievement.Completions == null)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, achievement);
        }

        protected override void Refresh(UserReadContext user) 
        {
            // Before Set has bound a quest, the properties are left as they are.
            if (_achievementRef.IsNull)
                return;

            QuestState achievement = _achievementRef.Get(user);
            bool isCompleted = achievement.StateId == QuestStateId.Completed;
            ProgressVisibility.Set(!isCompleted);
            if (isCompleted)
                return;

            UpdateProgress(user);
        }
        
        private void UpdateProgress(UserReadContext user) 
        {
            QuestState achievement = _achievementRef.Get(user);
            // Only the first completion is read, and only when it is a stats condition.
            if (achievement.Completions == null || achievement.Completions[0].ByStats == null)
                return;

            var completion = achievement.Completions[0].ByStats;
            var currentValue = (int)user.Stats.GetValue(completion.StatsTypeId);
            // Clamps the stat to the requirement, so a value of 12 against 10 required shows as
            // 10/10.
            currentValue = currentValue > completion.ValueRequired ? (int) completion.ValueRequired : currentValue;
            ProgressValue.Set((float)(currentValue/completion.ValueRequired));
            ProgressText.Set(string.Format("{0}/{1}", currentValue, completion.ValueRequired));
        }
    }
}
