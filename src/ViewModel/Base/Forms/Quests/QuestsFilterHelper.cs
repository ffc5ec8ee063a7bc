/*
 * Builds the item contexts shown in the quest list and answers related queries about completed and
 * event quests. GetSortedQuestsList concatenates sections in a fixed order: completed, tutorial,
 * temporary, military, construction, scientific, ability, achievement and Varia.
 * GetQuestsContextList caps each section at a limit and tags its items with first-in-group and
 * last-in-group flags. Each section's query is run and copied into a list when GetSortedQuestsList
 * is called, but the QuestItemContext objects are only created as the result is enumerated.
 * Battle-type temporary quests are kept out of this list and are served separately through
 * GetPersonalEventQuests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.AbTests;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.Quests;
using Assets.Model;
using static Assets.Model.AppModel;

namespace Assets.ViewModel.Base.Forms.Quests
{

public static class QuestsFilterHelper
{

    /// <summary>
    /// Bundles the inputs for MakeItemContexts; a null Limit becomes 4 there.
    /// </summary>
    private struct QuestFilterParams
    {
		public IEnumerable<QuestState> Quests;
		public CloseQuestContext CloseQuestContext;
		public long RecommendedQuestId;
        public int? Limit;
    }

	private static bool IsRecommended(QuestState qs, long recommendedQuestId)
	{
		return qs.PrototypeId == recommendedQuestId;
	}

	/// <summary>
	/// recommendedQuestId is forwarded to every section, but each list item is created with
	/// IsRecommended false. The recommended quest itself is built separately by
	/// GetRecommendedQuestParams.
	/// </summary>
	public static SmartIEnumerable<QuestItemContext> GetSortedQuestsList(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
    {
        var statesList = GetCompletedQuests(user, closeQuestContext, recommendedQuestId)
			.Concat(GetTutorialQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetTemporaryQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetMilitaryQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetConstructionQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetScientificQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetAbilityQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetAchievmentQuests(user, closeQuestContext, recommendedQuestId))
			.Concat(GetVariaQuests(user, closeQuestContext, recommendedQuestId));

		return new SmartIEnumerable<QuestItemContext>(statesList);
    }




	/// <summary>
	/// Completed quests, excluding temporary battle quests, capped at 10 items.
	/// </summary>
	private static IEnumerable<QuestItemContext> GetCompletedQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		var completedStates = user.Quests.GetCompletedQuests()
		.Where(q => !CheckIsTemporaryBattleQuests(q));

		// Если мы находимся в эксперименте волшебника, то квесты связанные с ним выводим в списке первыми
		if (AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard))
		{
			// OrderBy is stable, so wizard quests move to the front while both parts keep their
			// relative order. For example, [a, w1, b, w2] becomes [w1, w2, a, b].
			completedStates = completedStates.OrderBy(q =>
			q != null && QuestsHelper.NewWizardPrototypeIds.Contains(q.PrototypeId) ? 0 : 1);
		}

		var filterParams = GetQuestFilterParams(completedStates, closeQuestContext, recommendedQuestId, 10);
		return MakeItemContexts(user, filterParams);
	}

	private static IEnumerable<QuestItemContext> GetTutorialQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		// Quest 200184 is included only while it is not completed and only outside the wizard
		// group. It is placed ahead of the other tutorial quests, and it is excluded from those so
		// it is not listed twice. The section is capped at 4.
		var tutorialStates = user.Quests.OpenedStates
			.Where(qs => qs.StateId != QuestStateId.Completed && qs.PrototypeId == 200184 && !AbTest.IsUserInGroup(AbTestGroupId.ElvesUnityWizard))
			.Concat(user.Quests.GetTutorialQuests().Where(qs => qs.PrototypeId != 200184));
		return GetQuestsContextList(user, tutorialStates.ToList(), closeQuestContext, recommendedQuestId, 4);
	}

	private static IEnumerable<QuestItemContext> GetAchievmentQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		// Unlike the sections routed through MakeItemContexts, achievement and Varia quests call
		// GetQuestsContextList with no limit, so every state is listed.
		return GetQuestsContextList(user, user.Quests.GetSortedAchievementQuests(), closeQuestContext, recommendedQuestId);
	}

	private static IEnumerable<QuestItemContext> GetVariaQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		return GetQuestsContextList(user, user.Quests.GetVariaQuests().ToList(), closeQuestContext, recommendedQuestId);
	}

	private static IEnumerable<QuestItemContext> GetMilitaryQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		// With story raids enabled, opened story quests come first, and Union drops any state that
		// the military query also returns.
		var allStates = AppModel.Settings.Features.StoryRaidsEnabled
			? user.Quests.GetOpenedStoryQuests().Union(user.Quests.GetSortedMilitaryQuests())
			: user.Quests.GetSortedMilitaryQuests();
		var filterParams = GetQuestFilterParams(allStates, closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

	private static IEnumerable<QuestItemContext> GetScientificQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		var filterParams = GetQuestFilterParams(user.Quests.GetResearchQuests(), closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

	private static IEnumerable<QuestItemContext> GetAbilityQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		var filterParams = GetQuestFilterParams(user.Quests.GetAbilityQuests(), closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

	private static IEnumerable<QuestItemContext> GetConstructionQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		var filterParams = GetQuestFilterParams(user.Quests.GetConstructionQuests(), closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

	private static IEnumerable<QuestItemContext> GetTemporaryQuests(UserReadContext user, CloseQuestContext closeQuestContext, long recommendedQuestId)
	{
		// Battle quests are removed here; they appear through GetPersonalEventQuests instead.
		var queryStates = user.Quests.GetTemporaryQuests(false).Where(q => !CheckIsBattleQuest(q));
		var filterParams = GetQuestFilterParams(queryStates, closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

    /// <summary>
    /// Квесты мероприятий. Возвращает все бытроистекающие квесты со времнем истечения больше или рано половине срока 
    /// и все динамические шахты
    /// </summary>
    public static IEnumerable<QuestState> GetPersonalEventQuests(UserReadContext user)
    {
        // Battle-type states from GetTemporaryQuests(true), followed by dynamic mine quests;
        // Concat does not remove a state that appears in both.
        return user.Quests.GetTemporaryQuests(true).Where(CheckIsBattleQuest).Concat(user.Quests.GetDynamicMineQuests(true));
    }

    /// <summary>
	/// Определяет тип квеста, как быстрый квест на захват военных точек
	/// </summary>
	public static bool CheckIsTemporaryBattleQuests(QuestState state)
	{
        // The deadline requirement means battle quests without a TimeDeadline still pass the
        // filter in GetCompletedQuests.
        return state.TimeDeadline != null && CheckIsBattleQuest(state);
	}

    private static bool CheckIsBattleQuest(QuestState state)
    {
        // Only the first completion is inspected. The quest counts as a battle quest when that
        // completion has ByBattle or RaidLocation set, or a server completion whose code is
        // CaptureMine or CollectResourcesFromMine. A null state or null Completions gives false.
        return state != null && state.Completions != null && (
            state.Completions[0].ByBattle != null ||
            state.Completions[0].RaidLocation != null ||
            (state.Completions[0].ByServer != null &&
             (state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CaptureMine ||
              state.Completions[0].ByServer.Code == QuestCompletionByServerCode.CollectResourcesFromMine)));
    }

    /// <summary>
    /// The int recommendedQuestId widens to long, and with no explicit limit the result is capped
    /// at 4.
    /// </summary>
    public static IEnumerable<QuestItemContext> GetTemporaryBattleQuestsContexts(UserReadContext user, CloseQuestContext closeQuestContext, int recommendedQuestId)
	{
		var filterParams = GetQuestFilterParams(GetPersonalEventQuests(user), closeQuestContext, recommendedQuestId);
		return MakeItemContexts(user, filterParams);
	}

	private static QuestFilterParams GetQuestFilterParams(IEnumerable<QuestState> quests, CloseQuestContext closeQuestContext, long recommendedQuestId, int? limit = null)
	{
		return new QuestFilterParams 
		{ 
			Quests = quests,
			CloseQuestContext = closeQuestContext,
			RecommendedQuestId = recommendedQuestId,
			Limit = limit
		};
	}
	
	private static QuestItemContext CreateContext(UserReadContext user, QuestState state, CloseQuestContext closeQuestContext, bool isFirstInGroup, bool isLastInGroup)
	{
		// The quest is looked up by QuestId only to compute the item's group.
		Quest quest = user.Quests[state.QuestId];

		var item = new QuestItemContext();
		item.Set(user, new QuestItemContext.Params()
		{
			CloseQuestContext = closeQuestContext,
			QuestStateRef     = UserRef.Make(user, state),
			Group             = QuestItemHelper.GetQuestGroup(state, quest),
			IsRecommended     = false,
			IsFirstInGroup    = isFirstInGroup,
			IsLastInGroup     = isLastInGroup
		});

		return item;
	}
	
	
	
	
	private static IEnumerable<QuestItemContext> MakeItemContexts(UserReadContext user, QuestFilterParams itemParam)
	{
        // Sections with no explicit limit get 4 here; only direct calls to GetQuestsContextList
        // can be unbounded.
        int limit = itemParam.Limit.HasValue ? itemParam.Limit.Value : 4;
        return GetQuestsContextList(user, itemParam.Quests.ToList(), itemParam.CloseQuestContext, itemParam.RecommendedQuestId, limit);
	}
	
	/// <summary>
	/// Iterator with a one-element look-ahead: each state is emitted one step late so that the
	/// final state can be flagged last. i is the 1-based position of previous, and a state is
	/// yielded only while i &lt;= limit. With 3 states and limit 4, A (first) is yielded at i=1 and
	/// B at i=2, then C at i=3 after the loop, flagged last. With 6 states and limit 4, only the
	/// first four are yielded and none is flagged last.
	/// </summary>
	private static IEnumerable<QuestItemContext> GetQuestsContextList(UserReadContext user, List<QuestState> questStates, CloseQuestContext closeQuestContext, long recommendedQuestId, int? limit = null)
	{
		if (questStates.Count > 0)
		{
            using (var e = questStates.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    QuestState previous = e.Current;
                    bool isFirst = true;

                    int i = 1;
                    while (e.MoveNext())
                    {
                        if (!limit.HasValue || i <= limit.Value)
                        {
                            yield return CreateContext(user, previous, closeQuestContext, isFirst, false);
                        }
                        isFirst = false;
                        previous = e.Current;
                        ++i;
                    }

                    if (!limit.HasValue || i <= limit.Value)
                    {
                        yield return CreateContext(user, previous, closeQuestContext, isFirst, true);
                    }
                }
            }
		}
    }
    
    public static QuestItemContext.Params GetRecommendedQuestParams(UserReadContext user, out long prototype)
    {
        // -1 means no quest is recommended; in that case a default Params is returned.
        prototype = -1;

        QuestState recommendedQuestState = user.Quests.GetRecommendedQuest();
        if (recommendedQuestState == null)
            return new QuestItemContext.Params();
        
        prototype = recommendedQuestState.PrototypeId;

        return new QuestItemContext.Params()
        {
            QuestStateRef = UserRef.Make(user, recommendedQuestState),
            Group = QuestItemHelper.QuestGroup.Recommended,
            IsFirstInGroup = true,
            IsLastInGroup = true,
            IsRecommended = true
        };
    }

    public static bool CheckForCompletedQuests(UserReadContext user)
    {
        // Applies the same filter as GetCompletedQuests, so it reports whether the completed
        // section has anything to show.
        return user.Quests.GetCompletedQuests().FirstOrDefault(q => !CheckIsTemporaryBattleQuests(q)) != null;
    }

}

}
