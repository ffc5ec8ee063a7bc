/*
 * Description tab of the tournament form, which switches between an in-progress and a completed
 * info panel. Set only stores the quest-state reference. Subscribe and Refresh later read the
 * state through it and return early while it is null.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
	public class TournamentInfoContext : RefreshableContext, ITournamentTabContext
	{
		private UserRef<QuestState> _questStateRef;

		public readonly TournamentInProgressInfoContext InProgressInfo = new TournamentInProgressInfoContext();
		public readonly TournamentCompletedInfoContext CompletedInfo = new TournamentCompletedInfoContext();
		public readonly IntProperty TournamentStateId = new IntProperty();

		public TournamentInfoContext()
		{
		}

		public void Set(UserReadContext user, UserRef<QuestState> questStateRef)
		{
			_questStateRef = questStateRef;
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (_questStateRef.IsNull)
			{
				return;
			}
			var questState = _questStateRef.Get(user);
			Subscriber.Enable(user.Quests.QuestStateChanged, questState);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_questStateRef.IsNull)
			{
				return;
			}
			var questState = _questStateRef.Get(user);
			var id = questState.StateId;
			// Exposes the raw state id so the view can pick which panel to display.
			TournamentStateId.Set((int)id);
			// New and InProgress share the in-progress panel. Any other state id updates neither
			// child, so it keeps its earlier contents.
			switch (id)
			{
				case QuestStateId.New:
				case QuestStateId.InProgress:
					InProgressInfo.Set(user, questState);
					break;
				case QuestStateId.Completed:
					CompletedInfo.Set(user, questState);
					break;
			}
		}
	}
}
