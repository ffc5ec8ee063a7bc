/*
 * One client event for the trigger system: a user id, an event type and an optional worker count
 * and gold amount, serialized under short keys.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Triggers.Data
{
	public class TriggerEvent
	{
		[JsonAttribute("u")]
		public long UserId;

		[JsonAttribute("e")]
		public TriggerEventType EventType;

		[JsonAttribute("w")]
		public int? WorkersCount;

		[JsonAttribute("g")]
		public double? GoldMoney;

		public TriggerEvent(long userId, TriggerEventType type, int? workersCount = null, double? goldMoney = null)
		{
			UserId = userId;
			EventType = type;
			WorkersCount = workersCount;
			GoldMoney = goldMoney;
		}
	}
}
