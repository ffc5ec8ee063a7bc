/*
 * Requests the general rating for a period with a given number of entries, using the RatingCmd
 * base.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings
{
	public class GetRatingCmd : RatingCmd
	{
		public GetRatingCmd(RatingPeriod period, int count)
			: base(period)
		{
			Init("Rating.Get", new Input { RatingPeriod = period, Count = count });
		}
	}
}
