/*
 * Dynamic mine completion detail plus the update run when resources are collected. Collected
 * derives the resource type from the collected resources and adds their capacity to
 * ResourcesCollected in the quest states that UpdateState selects. A state qualifies when its
 * first completion is a capture-and-collect mine quest for that type. Afterwards a states-changed
 * signal is enqueued.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;
using JsonProperty = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
	public class QuestCompletionDynamicMine
	{
		[JsonProperty("a")] public DynamicMineQuestActionType ActionType;

		[JsonProperty("r")]
		public ResourceTypeId? ResourceTypeId;

		[JsonProperty("l")]
		public int Level;

		[JsonProperty("m")]
		public double? MinutesToDefend;

		[JsonProperty("s")]
		public Dictionary<long, DateTime> DefendingStartTimeByLocationId;

		[JsonProperty("c")]
		public double? ResourcesToCollect;

		[JsonProperty("f")]
		public double? ResourcesCollected;
		
		public static void Collected(UserWrapper user, Resources resources)
		{
			var typeId = resources.ToResourcesType();
			user.Quests.UpdateState(s => IsCaptureAndCollect(s, typeId),
			                        s =>
			                        	{
			                        		var c = s.Completions[0].DynamicMine;
			                        		// Accumulation needs ResourcesCollected to already
			                        		// hold a number, because lifted nullable addition
			                        		// keeps a null as null.
			                        		c.ResourcesCollected = c.ResourcesCollected + resources.Capacity();
			                        	});
			user.Quests.StatesChanged.Enqueue();
		}

		private static bool IsCaptureAndCollect(QuestState state, ResourceTypeId type)
		{
			// Only the first completion is inspected, and a state with no completions never
			// matches.
			if (state.Completions.IsNullOrEmpty()) return false;
			var completion = state.Completions[0].DynamicMine;
			return completion != null
				   && completion.ActionType == DynamicMineQuestActionType.CaptureAndCollect
				   && completion.ResourceTypeId == type;
		}
	}
}
