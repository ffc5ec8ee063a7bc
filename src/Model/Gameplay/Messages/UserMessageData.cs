/*
 * Holds a user's serialized messaging state under short JSON keys and merges a newer copy of
 * itself into this one. Update matches messages by header id through UpdatableUtils. The callback
 * it passes censors each message it is given, raises a notification, hands the message to battle
 * processing and queues the added event. All other fields are replaced with the incoming ones, and
 * the dialogs are rebuilt last. CalcHash folds every field into one int.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Common;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Messages
{
	public class UserMessageData : IUpdatable<UserMessageData>
	{
		[Json("i")] public long NextMesssageId;
		[Json("s")] public int MessagesSentToday;
		[Json("t")] public long SentUrlsInMessagesTimes;
		[Json("h")] public long SentForbiddenWordsTimes;
		[Json("l")] public int? BattleReportLossesThreshold;
		[Json("c")] public bool IgnoreSuccessIntelligenceDefense;
	    [Json("f")] public bool IgnoreSuccessTowerDefence;
	    [Json("x")] public bool IgnoreSuccesTowerGuardDefense;
		[Json("z")] public DateTime? LastRatingWinnersMessageTime;
		[Json("m")] public List<Message> Messages;
	    [Json("d")] public List<TroopsOrderId> DiplomaticAdviserBattleReportsTypes;
		[Json("b")] public List<long> BlackList;
		[Json("r")] public bool ConsumptionBonusBoostAutoRenewalMessageSent;
		[Json("p")] public List<PendingMessage> PendingMessages;

        
		public void Update(UserEditContext user, UserMessageData data)
		{
			// Messages are matched by header id, and each message handed to the callback is
			// censored before notification and battle processing see it.
			UpdatableUtils.Update(
				user,
				ref Messages,
				data.Messages,
				(m, m2) => m.Header.Id == m2.Header.Id,
				(u, m) =>
				{
					m.Body.Text = ProfanityManager.Censor(m.Body.Text);

					u.Notifications.MessageReceived(m);
					u.Messages.ProcessBattle(m);
					u.Messages.OnMessagesAdded.Enqueue();
				});

			// The remaining fields are taken from data by assignment, so collections such as
			// BlackList and PendingMessages become the incoming list objects.
			BlackList = data.BlackList;
			NextMesssageId = data.NextMesssageId;
			MessagesSentToday = data.MessagesSentToday;
			SentUrlsInMessagesTimes = data.SentUrlsInMessagesTimes;
			SentForbiddenWordsTimes = data.SentForbiddenWordsTimes;
			BattleReportLossesThreshold = data.BattleReportLossesThreshold;
			IgnoreSuccessIntelligenceDefense = data.IgnoreSuccessIntelligenceDefense;
			LastRatingWinnersMessageTime = data.LastRatingWinnersMessageTime;
		    IgnoreSuccessTowerDefence = data.IgnoreSuccessTowerDefence;
            IgnoreSuccesTowerGuardDefense = data.IgnoreSuccesTowerGuardDefense;
		    DiplomaticAdviserBattleReportsTypes = data.DiplomaticAdviserBattleReportsTypes;
			ConsumptionBonusBoostAutoRenewalMessageSent = data.ConsumptionBonusBoostAutoRenewalMessageSent;
			PendingMessages = data.PendingMessages;

			// Runs after every field is set, so the rebuild happens once all new values are in
			// place.
			user.Messages.UpdateOnFullUserRefresh();
		}

		/// <summary>
		/// Each step multiplies by 397 and XORs in the next field, wrapping on int overflow in the
		/// default unchecked context. For example, from hash 1 with MessagesSentToday 3, the step
		/// gives 397 ^ 3 = 398. A null list contributes 0.
		/// </summary>
		public int CalcHash()
		{
			int hash = NextMesssageId.GetHashCode();
			hash = hash * 397 ^ MessagesSentToday;
			hash = hash * 397 ^ SentUrlsInMessagesTimes.GetHashCode();
			hash = hash * 397 ^ SentForbiddenWordsTimes.GetHashCode();
			hash = hash * 397 ^ BattleReportLossesThreshold.GetHashCode();
			hash = hash * 397 ^ IgnoreSuccessIntelligenceDefense.GetHashCode();
			hash = hash * 397 ^ LastRatingWinnersMessageTime.GetHashCode();
			hash = hash * 397 ^ IgnoreSuccessTowerDefence.GetHashCode();
			hash = hash * 397 ^ IgnoreSuccesTowerGuardDefense.GetHashCode();
			hash = hash * 397 ^ ConsumptionBonusBoostAutoRenewalMessageSent.GetHashCode();
			hash = hash * 397 ^ (DiplomaticAdviserBattleReportsTypes != null ? UpdatableUtils.CalcHash(DiplomaticAdviserBattleReportsTypes) : 0);
			hash = hash * 397 ^ (Messages != null ? UpdatableUtils.CalcHash(Messages) : 0);
			hash = hash * 397 ^ (BlackList != null ? UpdatableUtils.CalcHash(BlackList) : 0);
			hash = hash * 397 ^ (PendingMessages != null ? UpdatableUtils.CalcHash(PendingMessages) : 0);
			return hash;
		}
	}

	/// <summary>
	/// Unlike the other serialized types here, none of these fields carries a Json attribute.
	/// </summary>
	public class PendingMessage
	{
		public PendingMessageType Type;
		public int? QuestPrototypeId;
		public long? RatingUserScore;
		public int? RatingUserLeague;
	}
}
