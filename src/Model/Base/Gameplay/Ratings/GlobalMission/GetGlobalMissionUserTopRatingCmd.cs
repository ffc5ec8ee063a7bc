/*
 * Requests the global mission user top rating with no input and stores the result under the
 * all-time period.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.GlobalMission
{
	public class GetGlobalMissionUserTopRatingCmd : GameCmd<RatingOutput>
	{
		public GetGlobalMissionUserTopRatingCmd()
		{
			Init("Rating.GetGlobalMissionUserTopRating");
		}

		protected override void OnOk(RatingOutput result)
		{
			// Global mission tops are not tied to a rating period, so AllTime is used.
			AppModel.Ratings.Update(RatingPeriod.AllTime, result);
		}
	}
}
