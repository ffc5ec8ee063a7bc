/*
 * Requests the user top rating of one tournament prototype, sent as a bare int input, and stores
 * it under the all-time period.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Ratings;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
	public class GetTournamentUserTopRatingCmd : GameCmd<int, RatingOutput>
	{
		public GetTournamentUserTopRatingCmd(int prototypeId)
		{
			// The prototype id itself is the whole request input, with no wrapper object.
			Init("Rating.GetTournamentUserTopRating", prototypeId);
		}

		protected override void OnOk(RatingOutput result)
		{
			AppModel.Ratings.Update(RatingPeriod.AllTime, result);
		}
	}
}
