/*
 * Requests the alliance rating for a period and entry count through the shared RatingCmd base.
 */
namespace Assets.Model.Base.Gameplay.Ratings
{
	public class GetRatingAlliancesCmd : RatingCmd
	{
		public GetRatingAlliancesCmd(RatingPeriod period, int count)
			: base(period)
		{
			// Sends the period and count under the alliances rating method.
			Init("Rating.GetAlliances", new Input { RatingPeriod = period, Count = count });
		}
	}
}
