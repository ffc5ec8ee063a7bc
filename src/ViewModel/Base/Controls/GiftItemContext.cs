/*
 * Shows a gift quest as an item in the global event selector. It keeps a user reference to the
 * quest state, fills the name and icon from the quest, and takes the expiration from the state's
 * deadline. It opens the reward popup on request. Set ignores data without a state, and the other
 * members return early while no state reference is held.
 */
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Controls
{
	public class GiftItemContext : GlobalEventSelectorItemContext
	{
		private UserRef<QuestState> _stateRef;

		public readonly StringProperty GiftIconName = new StringProperty();

		public UserRef<QuestState> StateRef
		{
			get { return _stateRef; }
		}

		public override void Set(UserReadContext user, Params data)
		{
			// Data without a state is ignored entirely, so base.Set is not called either.
			if (data.State == null)
				return;
			_stateRef = new UserRef<QuestState>(user, data.State);
			base.Set(user, data);
		}

		protected override void Initialize(UserReadContext user)
		{
			if (_stateRef.IsNull)
				return;

			QuestState state = _stateRef.Get(user);
			int questId = state.QuestId;
			Quest quest = user.Quests[questId];
			// An unknown quest id leaves the name and icon unset.
			if (quest == null)
				return;

			Name.Set((string) quest.Name);
			GiftIconName.Set(quest.IconUrlMobile);
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (_stateRef.IsNull)
				return;

			QuestState state = _stateRef.Get(user);

			Subscriber.EnableOnNormalized();
			Subscriber.Enable(user.Quests.QuestStateChanged, state);
		}

		protected override System.DateTime? GetExpirationTime(UserReadContext user)
		{
			if (_stateRef.IsNull)
				return null;

			QuestState state = _stateRef.Get(user);
			return state.TimeDeadline;
		}

		public void OnGetReward()
		{
			if (_stateRef.IsNull)
				return;

			QuestState state;
			// The state is read inside a short-lived user read context that is disposed before the
			// popup opens.
			using (UserReadContext userContext = AppModel.ReadUser())
			{
				state = _stateRef.Get(userContext);
			}
			AppViewModel.Popups.Open(PopupType.GiftRewardPopup, new GiftRewardPopupContext.State {QuestState = state});
		}
	}
}
