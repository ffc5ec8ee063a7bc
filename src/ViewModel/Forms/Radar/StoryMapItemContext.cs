/*
 * Models one story map item: either a level-up mission for a level, or a story step with its
 * attacking and defensive raid locations. Refresh sets State from the user's highest won level or,
 * for story items, from the user's current story step and its completion. For story items it also
 * marks whether each location kind is closed. Subscribe refreshes story items when a matching raid
 * location changes, or a quest with a matching completion. OnClick chooses a side mission form, a
 * level-up popup or a closed-location message from State and item kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Forms.Radar
{
	public class StoryMapItemContext : RefreshableContext
	{
		public readonly IntProperty State = new IntProperty();

		public readonly IntProperty Level = new IntProperty();

		public readonly BoolProperty IsStory = new BoolProperty();

		public readonly IntProperty Index = new IntProperty();

		public readonly BoolProperty AttckingClosed = new BoolProperty();

		public readonly BoolProperty DefensiveClosed = new BoolProperty();

		/// <summary>
		/// Built from the first attacking and first defensive location of this step found at
		/// construction. OnClick resolves them again through a fresh user context.
		/// </summary>
		private UserRef<RaidLocation> _storyAttackingLocationRef;

		private UserRef<RaidLocation> _storyDefensiveLocationRef;

		/// <summary>
		/// Level item: Index equals the level, IsStory stays false and no story ids are set.
		/// </summary>
		public StoryMapItemContext(int level)
		{
			this.Level.Set(level);
			this.Index.Set(level);
		}

		public StoryMapItemContext(UserReadContext user, int level, int storyId, int stepId)
		{
			this.Level.Set(level);
			this.StoryId = storyId;
			this.StepId = stepId;
			this.IsStory.Set(true);
			List<RaidLocation> list = (from l in user.Raids.Locations
			where l.StoryInfo != null && l.StoryInfo.StoryId == storyId && l.StoryInfo.StepId == stepId
			select l).ToList<RaidLocation>();
			this._storyAttackingLocationRef = new UserRef<RaidLocation>(user, list.FirstOrDefault((RaidLocation l) => l.KindId == RaidLocationKindId.Attacking));
			this._storyDefensiveLocationRef = new UserRef<RaidLocation>(user, list.FirstOrDefault((RaidLocation l) => l.KindId == RaidLocationKindId.Defensive));
		}

		public int StoryId { get; private set; }

		public int StepId { get; private set; }

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, (RaidLocation location) => location.StoryInfo != null && location.StoryInfo.StoryId == this.StoryId && location.StoryInfo.StepId == this.StepId);
			base.Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged, (QuestState state) => state.Completions.FirstOrDefault((QuestCompletion completion) => completion.RaidLocation != null && completion.RaidLocation.StoryId == this.StoryId && completion.RaidLocation.StepId == this.StepId) != null);
		}

		protected override void Refresh(UserReadContext user)
		{
			int maxWonLevel = user.Raids.MaxWonLevel;
			bool isStory = this.IsStory;
			if (isStory)
			{
				int userStoryId;
				int userStepId;
				bool isCompleted = false;
				UserStoryInfo userStoryInfo = null;
				// Without a current story or stored story info, isCompleted stays false. The step
				// id from GetCurrentStory is still compared below.
				bool hasStoryInfo = SideMissionContext.GetCurrentStory(out userStoryId, out userStepId) && user.Raids.StoryData.StoryInfoById.TryGetValue(userStoryId, out userStoryInfo);
				if (hasStoryInfo)
				{
					isCompleted = (userStoryInfo.CompletedStep == userStepId);
				}
				// Earlier steps are Closed, and later steps are Unavailable. The current step is
				// Opened until it is completed, then Closed. For example, a user on step 2 not yet
				// completed gives step 1 Closed, step 2 Opened and step 3 Unavailable.
				bool isPastStep = this.StepId < userStepId;
				if (isPastStep)
				{
					this.State.Set((int)MapItemState.Closed);
				}
				else
				{
					bool isCurrentStep = this.StepId == userStepId;
					if (isCurrentStep)
					{
						this.State.Set(isCompleted ? (int)MapItemState.Closed : (int)MapItemState.Opened);
					}
					else
					{
						this.State.Set((int)MapItemState.Unavailable);
					}
				}
				// Each kind starts closed unless the item is Unavailable. Any location of that
				// kind that is not closed then marks the kind open.
				bool isAttackClosed = this.State != (int)MapItemState.Unavailable;
				bool isDefensiveClosed = this.State != (int)MapItemState.Unavailable;
				foreach (RaidLocation raidLocation in from location in user.Raids.Locations
				where location.StoryInfo != null && location.StoryInfo.StoryId == this.StoryId && location.StoryInfo.StepId == this.StepId
				select location)
				{
					bool closed = raidLocation.Closed;
					if (!closed)
					{
						bool isAttacking = raidLocation.KindId == RaidLocationKindId.Attacking;
						if (isAttacking)
						{
							isAttackClosed = false;
						}
						else
						{
							isDefensiveClosed = false;
						}
					}
				}
				this.AttckingClosed.Set(isAttackClosed);
				this.DefensiveClosed.Set(isDefensiveClosed);
			}
			else
			{
				// With 3 levels won, levels 1 to 3 are Closed, 4 is Opened and 5 onward
				// Unavailable.
				bool levelWon = this.Level <= maxWonLevel;
				if (levelWon)
				{
					this.State.Set((int)MapItemState.Closed);
				}
				else
				{
					bool isNextLevel = this.Level == maxWonLevel + 1;
					if (isNextLevel)
					{
						this.State.Set((int)MapItemState.Opened);
					}
					else
					{
						this.State.Set((int)MapItemState.Unavailable);
					}
				}
			}
		}

		public void OnClick()
		{
			// Acts on State as last set by Refresh.
			StoryMapItemContext.MapItemState itemState = (StoryMapItemContext.MapItemState)this.State.Value;
			switch (itemState)
			{
			case StoryMapItemContext.MapItemState.Closed:
			{
				bool isStory = this.IsStory;
				if (isStory)
				{
					bool hasQuestBonuses;
					bool attackingLocationValid;
					bool defensiveLocationValid;
					using (UserReadContext userReadContext = AppModel.ReadUser())
					{
						// Searches every opened quest for a completion on this story step; its
						// bonuses decide whether a closed step can still open.
						QuestState questState = userReadContext.Quests.OpenedStates.FirstOrDefault((QuestState state) => state.Completions != null && AotFixes.AotAny(state.Completions.Where((QuestCompletion completion) => completion.RaidLocation != null && completion.RaidLocation.StoryId == this.StoryId && completion.RaidLocation.StepId == this.StepId)));
						hasQuestBonuses = (questState != null && questState.Bonuses != null);
						RaidLocation attackingLocation = this._storyAttackingLocationRef.Get(userReadContext);
						RaidLocation defensiveLocation = this._storyDefensiveLocationRef.Get(userReadContext);
						attackingLocationValid = (attackingLocation != null && attackingLocation.Strength <= 5 && attackingLocation.Strength >= 1);
						defensiveLocationValid = (defensiveLocation != null && defensiveLocation.Strength <= 5 && defensiveLocation.Strength >= 1);
					}
					// A closed story step still opens its form when a matching quest has bonuses
					// or either location has a strength of 1 to 5. That is the range
					// RaidLocationContext.Set accepts.
					bool nothingToOpen = !hasQuestBonuses && !attackingLocationValid && !defensiveLocationValid;
					if (nothingToOpen)
					{
						AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-closedLocation-description"), DialogResult.Ok, true, null, null, DialogArg.ResultCloseTimer, null);
					}
					else
					{
						AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
						{
							StoryId = this.StoryId,
							StepId = this.StepId
						});
					}
				}
				else
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-closedLocation-description"), DialogResult.Ok, true, null, null, DialogArg.ResultCloseTimer, null);
				}
				break;
			}
			case StoryMapItemContext.MapItemState.Opened:
			{
				bool isStory = this.IsStory;
				if (isStory)
				{
					AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
					{
						StoryId = this.StoryId,
						StepId = this.StepId
					});
				}
				else
				{
					AppViewModel.Alerts.Open(PopupType.LevelUpMissionPopup, new LevelUpMissionContext.State
					{
						Level = this.Level.Value,
						ItemState = itemState
					});
				}
				break;
			}
			case StoryMapItemContext.MapItemState.Unavailable:
			{
				bool isStory = this.IsStory;
				if (isStory)
				{
					string localizationCode = string.Empty;
					// When static data has this story type and step, the step's Name is passed as
					// the popup's location name.
					RaidLocationStoryType raidLocationStoryType = StaticData.Current.RaidLocationStoryTypes.Find((RaidLocationStoryType st) => st.StoryId == this.StoryId);
					bool hasStoryType = raidLocationStoryType != null;
					if (hasStoryType)
					{
						RaidLocationStoryTypeStep raidLocationStoryTypeStep = raidLocationStoryType.Steps.Find((RaidLocationStoryTypeStep stp) => stp.StepId == this.StepId);
						bool hasStep = raidLocationStoryTypeStep != null;
						if (hasStep)
						{
							localizationCode = raidLocationStoryTypeStep.Name;
						}
					}
					AppViewModel.Alerts.Open(PopupType.LevelUpMissionPopup, new LevelUpMissionContext.State
					{
						Level = this.Level.Value,
						ItemState = itemState,
						StoryRaidLocationName = localizationCode
					});
				}
				else
				{
					AppViewModel.Alerts.Open(PopupType.LevelUpMissionPopup, new LevelUpMissionContext.State
					{
						Level = this.Level.Value,
						ItemState = itemState
					});
				}
				break;
			}
			}
		}

		/// <summary>
		/// Stored in State as int values.
		/// </summary>
		public enum MapItemState
		{
			Closed,
			Opened,
			Unavailable
		}
	}
}
