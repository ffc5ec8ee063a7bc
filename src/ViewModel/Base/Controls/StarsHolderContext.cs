using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls
{
	/// <summary>
	/// A row of rating stars (the app rate popup, a support ticket's rating). Rating is the number of
	/// stars chosen, 0 for none; a star click changes it only while IsCanSelectRating is set.
	/// </summary>
	public class StarsHolderContext : SimpleContext, ISettableContext<StarsHolderContext.State>
	{
		public class State
		{
			public bool IsCanSelectRating;
			public int Rating;
		}

		public readonly IntProperty Rating = new IntProperty();
		public readonly BoolProperty IsCanSelectRating = new BoolProperty();

		/// <summary>
		/// A rating counts once at least one star is chosen.
		/// </summary>
		public bool IsCorrectRating
		{
			get { return Rating.Value > 0; }
		}

		public void Set(State state)
		{
			IsCanSelectRating.Set(state.IsCanSelectRating);
			Rating.Set(state.Rating);
		}

		public void SelectRating(int rating)
		{
			if (!IsCanSelectRating.Value)
				return;
			Rating.Set(rating);
		}
	}
}
