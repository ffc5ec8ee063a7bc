/*
 * Computes the daily-quest button's badge count, completed icon and timer target. Set counts New
 * quests that have a static description, grouped by kind: alliance quests count only with an
 * alliance, and VIP quests only with an active VIP state. It also remembers the in-progress quest
 * with the earliest deadline. GetTimerText shows the time to that deadline, or, if there is none,
 * the time until the next daily-quest update. Visibility depends only on daily quest data being
 * present.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Forms.DailyQuests;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class DailyQuestButtonContext : MainUiButtonContext
    {
        private UserRef<QuestState> _currentQuestState;

        public DailyQuestButtonContext()
        {
        }

        public override void Set(UserReadContext user)
        {
            base.Set(user);

            if (!IsVisible.ReadValue())
                return;

            var quests = user.Quests.GetDailyQuests().ToList();

            var newDailyQuestsCount = 0;
            var newAllianceQuestsCount = 0;
            var newVipQuestsCount = 0;

            var hasAlliance = user.Alliance.HasAlliance;
            var isCompleteDailyQuests = false;

            foreach (var quest in quests)
            {
                // The description is matched on the prototype id shifted by a fixed offset. A
                // quest with no match is skipped entirely, even if completed. SingleOrDefault
                // throws if two descriptions share the id.
                var questDescription = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == quest.PrototypeId - 180000);
                if (questDescription == null)
                    continue;

                // Completed quests only raise the completed flag, and only New quests go on to be
                // counted. In-progress and other states are skipped here.
                switch (quest.StateId)
                {
                    case QuestStateId.Completed:
                        if (!isCompleteDailyQuests)
                            isCompleteDailyQuests = true;
                        continue;
                    case QuestStateId.New:
                        break;
                    default:
                        continue;
                }

                if (questDescription.Kind == DailyQuestKind.Daily)
                    newDailyQuestsCount++;

                // The kinds are exclusive, so the else-if never counts one quest twice. Alliance
                // and VIP quests are dropped when their condition fails.
                if (questDescription.Kind == DailyQuestKind.Alliance && hasAlliance)
                    newAllianceQuestsCount++;
                else if (questDescription.Kind == DailyQuestKind.Vip && user.Vip.ActiveState != null)
                    newVipQuestsCount++;
            }

            Amount.Set(newDailyQuestsCount + newAllianceQuestsCount + newVipQuestsCount);

            CompletedIconVisibility.Set(isCompleteDailyQuests);

            var activeQuests = quests.Where(q => q.StateId == QuestStateId.InProgress).ToList();

            // With no in-progress quest, FirstOrDefault gives null, so the timer falls back to the
            // next update time.
            if (activeQuests.Count <= 1)
            {
                _currentQuestState = new UserRef<QuestState>(user, activeQuests.FirstOrDefault());
            }
            else
            {
                var curQuest = activeQuests[0];

                // Keeps the earliest deadline, and quests without one never win. For example,
                // deadlines none, 2h, 1h keep the first quest, because every comparison with it
                // fails.
                foreach (var quest in activeQuests)
                {
                    if (quest.TimeDeadline != null && curQuest.TimeDeadline != null && quest.TimeDeadline.Value < curQuest.TimeDeadline.Value)
                        curQuest = quest;
                }

                _currentQuestState = new UserRef<QuestState>(user, curQuest);
            }
        }


        protected override bool GetVisibility(UserReadContext user)
        {
            return user.Quests.DailyQuestData != null;
        }

        protected override string GetTimerText(UserReadContext user)
        {
            var curQuest = _currentQuestState.Get(user);

            if (curQuest != null && curQuest.TimeDeadline != null)
            {
                var endTime = curQuest.TimeDeadline.Value - user.Normalization.Time;

                // With one second or less left, the reference is reset, so later calls use the
                // daily update timer until Set picks a quest again.
                if (endTime.TotalSeconds > 1.0)
                {
                    return MainUiButtonContext.GetTime(endTime);
                }

                _currentQuestState.Reset();
                return string.Empty;
            }

            if (user.Quests.DailyQuestData == null)
                return string.Empty;

            var nextUpdateTime = user.Quests.GetNextDailyQuestsTime();
            var timeLeft = nextUpdateTime - user.Normalization.Time;
            return MainUiButtonContext.GetTime(timeLeft);
        }

        public override void OnClick()
        {
            AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State { Type = DailyQuestKind.Daily });
        }
    }
}
