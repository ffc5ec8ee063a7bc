/*
 * Client-reported completion detail plus a lookup. The lookup finds the first in-progress client
 * quest state that has a completion with the given code and parameter. If one exists, it executes
 * a TryCompleteQuestCmd with that code and parameter.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay;
using JsonProperty = Assets.Serialization.JsonAttribute;

using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionByClient
	{
		[JsonProperty("c")] public QuestCompletionByClientCode Code;

		[JsonProperty("p")] public long Param;
		
		public static void TryComplete(UserReadContext user, QuestCompletionByClientCode code, int param = 0)
		{
			QuestState matchedQuestState = null;
			QuestCompletion matchedCompletion = null;
			// The inner break stops at the first matching completion and the outer break at its
			// state, so at most one command is executed per call.
			foreach (var state in user.Quests.ClientStates)
			{
				if(state.StateId != QuestStateId.InProgress) continue;
				
				foreach (var completion in state.Completions)
				{
					// Param is long and is compared with the int argument, which defaults to 0
					// when omitted.
					if (completion.ByClient.Code != code || completion.ByClient.Param != param)
					{
						continue;
					}
					matchedCompletion = completion;
					break;
				}
				if (matchedCompletion == null) continue;
				matchedQuestState = state;
				break;
			}

			if (matchedQuestState != null)
				new TryCompleteQuestCmd(matchedCompletion.ByClient.Code, matchedCompletion.ByClient.Param).Execute();
		}
	}
}
