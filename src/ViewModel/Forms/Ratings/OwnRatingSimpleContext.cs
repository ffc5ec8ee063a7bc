using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Forms.Ratings
{
	/// <summary>
	/// A user's own ratings on a profile: loads them for the period into AppModel.Ratings, which
	/// GetUserRatingsCmd skips while its cached copy is fresh.
	/// </summary>
	public class OwnRatingSimpleContext : SimpleContext
	{
		public void Set(long userId, RatingPeriod period = RatingPeriod.AllTime)
		{
			new GetUserRatingsCmd(userId).Execute();
		}
	}
}
