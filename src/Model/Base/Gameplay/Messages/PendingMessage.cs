/*
 * Describes a message waiting to be shown, with optional quest and rating values.
 */
using System;
using Assets.Model.Gameplay.Messages;

namespace Assets.Model.Base.Gameplay.Messages
{
	public class PendingMessage
	{
		public PendingMessageType Type;

		public int? QuestPrototypeId;
		public long? RatingUserScore;
		public int? RatingUserLeague;
	}
}
