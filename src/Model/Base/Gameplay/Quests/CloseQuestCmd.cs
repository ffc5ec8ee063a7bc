/*
 * A user edit command that closes one quest. It records the quest id and the optional chosen bonus
 * ids as its serialized input. On a full user refresh it raises the award notification for that
 * quest state, passing the same bonus ids.
 */
using Assets.Model.Common.Analytics;
using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using JetBrains.Annotations;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests
{
	public class CloseQuestCmd : UserEditCmd<CloseQuestCmd.Input, Void>
	{
		private UserRef<QuestState> _stateRef;
		private readonly List<int> _selectedBonuses;

		public CloseQuestCmd(UserRef<QuestState> stateRef, List<int> selectableBonusesIds = null)
		{
			_stateRef = stateRef;
			_selectedBonuses = selectableBonusesIds;
			EventCategory = EventCategory.Quests;

			// Reads the user only to resolve the quest id from the state reference, so Init
			// registers the command under CloseQuest with that id.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				Init("CloseQuest", new Input {QuestId = stateRef.Get(user).QuestId, SelectableBonusesIds = selectableBonusesIds});
			}
		}

		#region Overrides of UserEditCmd<Input,Void>

		/// <summary>
		/// Uses the bonus ids kept from construction, which may be null, rather than reading them
		/// back from the input.
		/// </summary>
		protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
		{
			user.Notifications.QuestAwardReceived(_stateRef.Get(user), _selectedBonuses); // create notification of the last executed quest
		}

		#endregion

		public class Input
		{
			[JsonProperty("i")] public int QuestId;

			[JsonProperty("b"), CanBeNull] public List<int> SelectableBonusesIds;
		}
	}
}
