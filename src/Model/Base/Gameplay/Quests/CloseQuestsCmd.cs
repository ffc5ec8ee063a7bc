/*
 * A batched edit command that closes several quests as one command. States added before the first
 * ExecuteImpl are parked and replayed when it runs. After that, each added state is rewarded if
 * completed, removed from the user and remembered, and its id and bonus ids are appended to the
 * input. Flush runs the base execution only once the command has executed. Undo walks the input in
 * reverse to restore states and take back rewards.
 */
using Assets.Model.Common.Analytics;
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using JetBrains.Annotations;
using Assets.Model.Base.Common.Collections;
using System.Linq;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay;
using JsonProperty = Assets.Serialization.JsonAttribute;

using Assets.Model.Common.Logging;
namespace Assets.Model.Base.Gameplay.Quests
{
	public class CloseQuestsCmd : UserEditCmd<CloseQuestsCmd.Input, Void>
	{
		/// <summary>
		/// The same Input instance is given to Init, so quests appended in AddState become part of
		/// that input.
		/// </summary>
		private readonly Input _input;
		/// <summary>
		/// Keyed by quest id. It rejects a second close of the same quest and gives Undo the
		/// removed state, the quest and whether a reward was granted.
		/// </summary>
		private readonly Dictionary<int, QuestContainer> _closedQuests;
		/// <summary>
		/// NotExecuted until ExecuteImpl runs, then Executed. FlushedNotExecuted means Flush
		/// arrived before execution.
		/// </summary>
		private DelayState _commandDelayState = DelayState.NotExecuted;
		private readonly List<NotProcessedContainer> _notProcessedClosedQuests;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public CloseQuestsCmd()
		{
			Init("CloseQuests", _input = new Input {Quests = new List<QuestToClose>()});
			EventCategory = EventCategory.Quests;
			_closedQuests = new Dictionary<int, QuestContainer>();
			_notProcessedClosedQuests = new List<NotProcessedContainer>();
		}

		#region Overrides of UserEditCmd<Input,Void>

		protected override void ExecuteImpl()
		{
			// If Flush came first, execution runs the base command straight away instead of
			// collecting quests.
			if (_commandDelayState == DelayState.FlushedNotExecuted)
			{
				base.ExecuteImpl();
				return;
			}
			// The first execution does not run the base command. It only opens the batch and
			// replays parked states, leaving the base execution to Flush.
			if (_commandDelayState == DelayState.NotExecuted)
			{
				var user = UserEditContext.Current;
				// Set before the replay loop, because AddState parks states again unless the
				// command is already Executed.
				_commandDelayState = DelayState.Executed;
				// process quest container which was declared before command was executed
				foreach (var notProcessedContainer in _notProcessedClosedQuests)
				{
					AddState(user, notProcessedContainer.State, notProcessedContainer.SelectableBonusesIds);
				}
			}
		}

		#endregion

		public void Flush(UserEditContext user)
		{
			if (!AppModel.IsActive) return;

			// The base execution happens here only after ExecuteImpl has run. Otherwise the flag
			// makes the later ExecuteImpl do it.
			if (_commandDelayState == DelayState.Executed)
			{
				base.ExecuteImpl();
			}
			else
			{
				_commandDelayState = DelayState.FlushedNotExecuted;
			}
		}

		private enum DelayState
		{
			NotExecuted,
			Executed,
			FlushedNotExecuted
		}

		public void AddState(UserEditContext user, UserRef<QuestState> stateRef, List<int> selectableBonusesIds = null)
		{
			// Before execution only the reference and bonus ids are kept; nothing is rewarded or
			// removed yet.
			if (_commandDelayState != DelayState.Executed)
			{
				_notProcessedClosedQuests.Add(new NotProcessedContainer{State = stateRef, SelectableBonusesIds = selectableBonusesIds});
				return;
			}

			var state = stateRef.Get(user);
			var quest = user.Quests[state.QuestId];

			// A duplicate quest id is logged and ignored, so the input, rewards and states are not
			// touched twice.
			if (_closedQuests.ContainsKey(state.QuestId))
			{
				Log.WarnFormat("Quest already added [QuestId = {0}]", state.QuestId);
				return;
			}

			_input.Quests.Add(new QuestToClose {QuestId = state.QuestId, SelectableBonusesIds = selectableBonusesIds});

			var rewarded = false;

			// Only completed quests are rewarded and notified. Incomplete ones are still removed
			// below, and Rewarded tells Undo whether to take the reward back.
			if (user.Quests.IsCompleted(state))
			{
				user.Quests.AddReward(quest, state, selectableBonusesIds);
				rewarded = true;

				user.Notifications.QuestAwardReceived(stateRef.Get(user), selectableBonusesIds); // create notification of the last executed quest
			}

			user.Quests.RemoveState(state);

			_closedQuests.Add(state.QuestId, new QuestContainer {Quest = quest, State = state, Rewarded = rewarded});
		}

		protected override void Undo(UserEditContext user, Input input)
		{
			// Reverse order undoes the closes last-first. Each state is added back before its
			// reward is removed, using the bonus ids recorded in the input.
			foreach (var quest in input.Quests.AsEnumerable().Reverse())
			{
				var container = _closedQuests[quest.QuestId];
				var state = container.State;
				var questData = container.Quest;

				user.Quests.AddState(state);

				if (container.Rewarded)
				{
					user.Quests.RemoveReward(questData, state, quest.SelectableBonusesIds);
				}
			}
			return;
		}
		
		#region Nested classes

		private class QuestContainer
		{
			public QuestState State;
			public Quest Quest;
			public bool Rewarded;
		}
		private class NotProcessedContainer
		{
			public UserRef<QuestState> State;
			public List<int> SelectableBonusesIds;
		}
		
		public class QuestToClose
		{
			[JsonProperty("i")] public int QuestId;

			[JsonProperty("b"), CanBeNull] public List<int> SelectableBonusesIds;
		}

		public class Input
		{
			[JsonProperty("q")] public List<QuestToClose> Quests;
		}

		#endregion
	}
}
