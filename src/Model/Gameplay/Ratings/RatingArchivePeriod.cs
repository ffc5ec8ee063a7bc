/*
 * Archive periods from Minute 0 to Month 4, in declared order.
 */
namespace Assets.Model.Gameplay.Ratings
{
	public enum RatingArchivePeriod
	{
		Minute,

		Hour,

		Day,

		Week,

		Month
	}
}
