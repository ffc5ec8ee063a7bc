using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Forms.Ratings
{
	/// <summary>
	/// The form with a player's own ratings, opened from the rating list for the current user.
	/// </summary>
	public class OwnRatingContext : FormContext<OwnRatingContext.State>
	{
		public class State
		{
			public long UserId;
		}

		public readonly OwnRatingSimpleContext Ratings = new OwnRatingSimpleContext();

		protected override void Refresh(UserReadContext user)
		{
			// A form is refreshed once on creation, before it is opened with the user to show.
			if (CurrentState == null)
				return;
			Ratings.Set(CurrentState.UserId);
		}
	}
}
