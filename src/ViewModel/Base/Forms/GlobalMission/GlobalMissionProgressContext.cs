/*
 * Fills a global mission progress bar: the total collected bonus text, the player's own
 * contribution and its percentage, the fill value, the required total and the bonus icon URL. It
 * refreshes on quest state changes for the mission and reads only the first completion entry of
 * the mission state.
 */
using Assets.Model.Gameplay;
namespace Assets.ViewModel.Base.Forms.GlobalMission
{
	using Assets.Model.Base.Common.Misc;
	using Assets.Model.Common.Misc;
	using Assets.Model.Base.Gameplay.Quests.Data;
	using Assets.Model.Gameplay.Quests.Data;
	using Assets.ViewModel.Base.Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Assets.ViewModel.Base.Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;

	public class GlobalMissionProgressContext : RefreshableContext
	{
		public readonly LongProperty PlayerBonusContribution = new LongProperty();
		public readonly StringProperty TotalCollectedBonus = new StringProperty();
		public readonly StringProperty PlayerContributionPercent = new StringProperty();
		public readonly FloatProperty ProgressValue = new FloatProperty();
		public readonly FloatProperty MaxBonus = new FloatProperty();
		public readonly StringProperty BonusImageUrl = new StringProperty();

		protected override void Subscribe(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null)
			{
				return;
			}

			Subscriber.Enable(user.Quests.QuestStateChanged, user.GlobalEvents.GlobalMission);
		}

		protected override void Refresh(UserReadContext user)
		{
			var gmState = user.GlobalEvents.GlobalMission;

			// When the mission state, its completions or the global mission completion is missing,
			// the properties keep their previous values.
			if (gmState == null || gmState.Completions == null || gmState.Completions[0].GlobalMission == null)
			{
				return;
			}

			var quest = user.Quests[user.GlobalEvents.GlobalMission.QuestId];

			if (quest == null)
			{
				return;
			}

			var completion = gmState.Completions[0].GlobalMission;

			TotalCollectedBonus.Set(GlobalEventsHelper.GetTotalCollectedBonusText(completion));
			// The raw contribution and the required total are stored as numbers, while the text
			// and progress values are formatted by GlobalEventsHelper from the same completion.
			PlayerBonusContribution.Set(completion.BonusUserCurrent);
			ProgressValue.Set(GlobalEventsHelper.GetCollectionProgressvalue(completion));
			MaxBonus.Set(completion.BonusTotalRequired);
			PlayerContributionPercent.Set(GlobalEventsHelper.GetTotalCollectedBonusPercentText(completion));
			// The icon URL comes from the quest definition rather than the completion, so a
			// missing quest also skips every update above.
			BonusImageUrl.Set(quest.GlobalMissionBonusIconUrl);
		}
	}
}
