/*
 * Rating periods: AllTime is 0 and the default, then ThisWeek 1 and LastWeek 2.
 */
namespace Assets.Model.Gameplay.Ratings
{
	public enum RatingPeriod
	{
		AllTime,

		ThisWeek,

		LastWeek
	}
}
