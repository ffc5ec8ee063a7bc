/*
 * View-model for one row of a quest list. Set stores the quest, its state reference, grouping
 * flags and the close-quest context, and must run before Subscribe or Refresh, because both read
 * the stored state reference. Refresh fills the bindable properties in this order: quest info,
 * group header, title, deadline, picture, rewards, and finally the UI type ids. Quest-state
 * changes and normalized refreshes drive updates, and a refresh of the nested progress context
 * recomputes the UI type ids. View methods open the quest info or side-mission form, or pass the
 * quest to the close-quest context to claim its reward.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Atributes;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.SideMissions;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Forms.Questinfo;

namespace Assets.ViewModel.Forms.Quests
{
	public class QuestItemContext : RefreshableContext, ISettableContext<QuestItemContext.Params>
	{
		public struct Params
		{
			public Quest CurrQuest;
			public UserRef<QuestState> CurrQuestState;
			public bool IsFirstInGroup;
			public bool IsReccomended;
			public CloseQuestContext CloseQuestContext;
		}

		public readonly IntProperty QuestInfoUiTypeId = new IntProperty();
		public readonly IntProperty QuestUiTypeId = new IntProperty();

		public readonly IntProperty QuestStructureUiTypeId = new IntProperty();

		public readonly IntProperty QuestTypeId = new IntProperty();

		public readonly IntProperty GroupTypeId = new IntProperty();

		public readonly FloatProperty ImplementationProgressValue = new FloatProperty();

		public readonly StringProperty Title = new StringProperty();

		public readonly StringProperty GroupTypeTitle = new StringProperty();

		public readonly StringProperty RequiredLevel = new StringProperty();

		public readonly StringProperty DeadlineTime = new StringProperty();

		public readonly StringProperty CurrImplementationValue = new StringProperty();

		public readonly StringProperty ClaimRewardText = new StringProperty();

		public readonly StringProperty Avatar = new StringProperty();

		public readonly BoolProperty RequirementVisibility = new BoolProperty();

		public readonly BoolProperty ProgressVisibility = new BoolProperty();

		public readonly BoolProperty IsFirstInGroup = new BoolProperty();

		public readonly BoolProperty IsLastIngroup = new BoolProperty();

		public readonly BoolProperty IsRecommended = new BoolProperty();

		public readonly BoolProperty IsTemporary = new BoolProperty();

		public readonly BoolProperty IsCompleted = new BoolProperty();

		public readonly BoolProperty ShowProgress = new BoolProperty();

		public readonly BoolProperty IsFinalTutorialQuest = new BoolProperty();

		public readonly BoolProperty IsAchievement = new BoolProperty();

		/// <summary>
		/// Holds 1 when the quest failed and has a deadline, otherwise 0; ShowRewards compares
		/// against 0.
		/// </summary>
		public readonly IntProperty IsFailedTemporary = new IntProperty();

		public readonly QuestProgressContext QuestProgress = new QuestProgressContext();

		public readonly BoolProperty IsByBuilding = new BoolProperty();

		public readonly BoolProperty IsByTroops = new BoolProperty();

		public readonly BoolProperty IsByTechology = new BoolProperty();

		public readonly BoolProperty IsOther = new BoolProperty();

		public readonly IntProperty PictureId = new IntProperty();

		public readonly IntProperty Level = new IntProperty();

		public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();

		public readonly Collection<TrophyItemContext> QuestReward = new Collection<TrophyItemContext>();

		public readonly BoolProperty ShowRewards = new BoolProperty();

		private UserRef<QuestState> _questStateRef;

		private Quest _quest;

		private bool _isRecommended;

		/// <summary>
		/// Index passed to OnClick subscribers; it stays 0 until SetIndexInCollection is called.
		/// </summary>
		private int _indexInCollection;

		private CloseQuestContext _closeQuestContext;

		private bool _isFirstInGroup;

		/// <summary>
		/// Called from SetDeadlineTime each time the deadline is found missing or already passed,
		/// so it can fire on every such refresh.
		/// </summary>
		public Action OnDedlineTimeFinish;

		public event Action<int> OnClick;

		/// <summary>
		/// Only stores values and sets up the progress context; properties stay unset until Refresh
		/// runs.
		/// </summary>
		public void Set(Params data)
		{
			_closeQuestContext = data.CloseQuestContext;
			_questStateRef = data.CurrQuestState;
			_quest = data.CurrQuest;
			_isFirstInGroup = data.IsFirstInGroup;
			_isRecommended = data.IsReccomended;
			QuestProgress.Set(_questStateRef);
		}

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscriber.EnableOnNormalized();
			// Refreshes when this quest's state changes, in addition to the normalized refreshes
			// enabled above.
			base.Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
			// Recomputes the UI type ids whenever progress refreshes, since both ids depend on
			// ProgressVisibility.
			QuestProgress.OnRefreshed += UpdateUi;
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Only the deadline text is recomputed on normalized refreshes.
			UpdateQuest(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			QuestState currState = _questStateRef.Get(user);
			SetQuestInfo(user, currState, _quest);
			IsFirstInGroup.Set(_isFirstInGroup);
			// Only the first item of a group carries the group header title and index.
			if (_isFirstInGroup)
			{
				GroupTypeTitle.Set(QuestItemHelper.GetFullGroupTitle(currState, _quest, _isRecommended));
				GroupTypeId.Set(QuestItemHelper.DefineGroupIndex(currState, _quest, _isRecommended));
			}
			IsFinalTutorialQuest.Set(currState.PrototypeId == 200184 || _quest.CategoryId == QuestCategoryId.RaidStory);
			QuestProgress.Set(_questStateRef);
			// The required object, when found, sets the progress target, the preview level, the
			// title's object type and, for recommended items, the picture.
			SceneObject requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, new UserRef<QuestState>(user, currState));
			if (requiredSceneObject != null)
			{
				QuestProgress.SetRequiredObject(new UserRef<SceneObject>(user, requiredSceneObject));
				Level.Set(BuildingFormatHelper.GetBuildingPreviewLevel(requiredSceneObject));
			}
			Title.Set(user.Quests.GetQuestTitle(currState, _quest, (requiredSceneObject == null) ? null : requiredSceneObject.Type));
			ClaimRewardText.SetLocalizedValue(QuestItemHelper.GetClaimRewardButtonText(user, currState));
			// Runs after SetQuestInfo, so for a failed quest with time still left it overrides
			// IsTemporary to false.
			UpdateQuest(user);
			if (_isRecommended)
			{
				SetPicture(user, (requiredSceneObject == null) ? null : requiredSceneObject.Type);
			}
			if (currState.StateId == QuestStateId.Completed)
			{
				// The state's bonuses take precedence over the quest's; when both are null, an
				// empty QuestBonuses is shown.
				QuestBonuses bonuses = new QuestBonuses();
				if (currState.Bonuses != null)
				{
					bonuses = currState.Bonuses;
				}
				else if (_quest.Bonuses != null)
				{
					bonuses = _quest.Bonuses;
				}
				SetReward(bonuses);
			}
			ShowRewards.Set(currState.StateId == QuestStateId.Completed && QuestReward != null && QuestReward.Count > 0 && (currState.Bonuses != null || _quest.Bonuses != null) && IsFailedTemporary != null && IsFailedTemporary == 0);
			// Must come after ShowRewards is set, because the UI type id reads its value.
			UpdateUi(user);
		}

		private void UpdateUi(UserReadContext user)
		{
			QuestState currState = _questStateRef.Get(user);
			QuestUiTypeId.Set(QuestItemHelper.GetQuestUiTypeId(user, currState, ShowRewards.Value, QuestProgress.ProgressVisibility));
			QuestInfoUiTypeId.Set(QuestItemHelper.GetQuestInfoUiTypeId(user, currState, QuestProgress.ProgressVisibility));
		}

		private void SetPicture(UserReadContext user, SceneObjectType requiredSot)
		{
			QuestState currentState = _questStateRef.Get(user);
			var completions = currentState.Completions;
			bool isAchievement = QuestItemHelper.CheckIfIsAchievement(completions);
			IsAchievement.Set(isAchievement);
			if (isAchievement)
			{
				// Only the first completion is checked; without stats data, the prototype id is
				// cast to StatsTypeId for the picture.
				bool hasStatsCompletion = completions != null && completions[0].ByStats != null;
				PictureId.Set((int)(hasStatsCompletion ? completions[0].ByStats.StatsTypeId : ((StatsTypeId)currentState.PrototypeId)));
			}
			else if (requiredSot != null)
			{
				ObjectType.Set(requiredSot);
			}
		}

		public void SetIndexInCollection(int index)
		{
			_indexInCollection = index;
		}

		private void SetQuestInfo(UserReadContext user, QuestState questState, Quest quest)
		{
			if (quest != null && questState != null)
			{
				QuestTypeId.Set((int)quest.CategoryId);
				ProgressVisibility.Set(false);
				bool isFailed = user.Quests.IsFailed(questState);
				// A deadline quest is temporary while not completed, or when it has failed even if
				// completed.
				IsTemporary.Set(questState.TimeDeadline.HasValue && (questState.StateId != QuestStateId.Completed || isFailed));
				IsCompleted.Set(questState.StateId == QuestStateId.Completed);
				IsFailedTemporary.Set((isFailed && questState.TimeDeadline.HasValue) ? 1 : 0);
			}
		}

		private void UpdateQuest(UserReadContext user)
		{
			if (!_questStateRef.IsNull)
			{
				SetDeadlineTime(user, _questStateRef.Get(user));
			}
		}

		private void SetDeadlineTime(UserReadContext user, QuestState questState)
		{
			TimeSpan? timeSpan = user.Quests.LeftTimeToDeadLine(questState);
			// A failed quest with time still left stops being temporary, and normalized refreshes
			// are switched off, so no deadline text is set.
			if (user.Quests.IsFailed(questState) && timeSpan.HasValue)
			{
				if (timeSpan.HasValue && timeSpan.Value > TimeSpan.Zero)
				{
					IsTemporary.Set(false);
					base.Subscriber.DisableOnNormalized();
					return;
				}
			}
			// Both a missing deadline and a negative time left show the timed-out text; exactly
			// zero falls through to the formatted countdown.
			if (!timeSpan.HasValue || (timeSpan.HasValue && timeSpan.Value < TimeSpan.Zero))
			{
				string text = Localizer.Instance.Localize("forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut");
				// Wraps the localized text in color markup for the label.
				DeadlineTime.Set($"[DF3434]{text}[-]");
				if (OnDedlineTimeFinish != null)
				{
					OnDedlineTimeFinish();
				}
			}
			else
			{
				DeadlineTime.Set(QuestItemHelper.GetDeadLineTime(timeSpan.Value));
			}
		}

		public void MarkAsLastInGroup()
		{
			// Nothing in this class resets it to false.
			IsLastIngroup.Set(true);
		}

		private void SetReward(QuestBonuses bonuses)
		{
			QuestReward.Set(QuestRewardHelper.CreateTrophyItemContextList(bonuses, QuestRewardHelper.RewardDisplayMode.Small, true));
		}

		[ViewMethod]
		public void OnOpenQuestInfo()
		{
			if (_quest.CategoryId == QuestCategoryId.RaidStory)
			{
				int? storyId;
				int? stepId;
				// The user is read only to extract the raid ids; the form opens after the read
				// context is disposed.
				using (UserReadContext user = AppModel.ReadUser())
				{
					QuestState currentState = _questStateRef.Get(user);
					QuestCompletion raidCompletion = currentState.Completions.FirstOrDefault((QuestCompletion cmp) => cmp.RaidLocation != null);
					if (raidCompletion == null)
					{
						// Returning here also skips OnClick, so no click is reported when no
						// completion has a raid location.
						return;
					}
					storyId = raidCompletion.RaidLocation.StoryId;
					stepId = raidCompletion.RaidLocation.StepId;
				}
				if (storyId.HasValue && stepId.HasValue)
				{
					AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
					{
						StoryId = storyId.Value,
						StepId = stepId.Value
					});
				}
			}
			else
			{
				AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(_questStateRef, _quest));
			}
			if (this.OnClick != null)
			{
				// Reports the stored collection index after either form has been opened.
				this.OnClick(_indexInCollection);
			}
		}

		private void ClaimReward()
		{
			// The close-quest context receives the state reference; the null second argument is
			// passed as is.
			_closeQuestContext.AddQuest(_questStateRef, null);
		}

		[ViewMethod]
		public void OnClaimReward()
		{
			if (_quest != null)
			{
				ClaimReward();
			}
		}
	}
}
