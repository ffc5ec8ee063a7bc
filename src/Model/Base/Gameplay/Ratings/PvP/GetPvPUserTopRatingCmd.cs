/*
 * Requests the PvP user top rating with no input and stores it under the all-time period.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.PvP
{
	public class GetPvPUserTopRatingCmd : GameCmd<RatingOutput>
	{
		public GetPvPUserTopRatingCmd()
		{
			Init("Rating.GetPvPUserTopRating");
		}

		protected override void OnOk(RatingOutput result)
		{
			AppModel.Ratings.Update(RatingPeriod.AllTime, result);
		}
	}
}
