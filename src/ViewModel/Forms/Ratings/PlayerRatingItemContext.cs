/*
 * Holds the display properties of one player's row in a rating list: formatted points, a place
 * number or cup flags for places 1 to 3, an optional prize and the rating icon to show. One
 * constructor makes a header-style item that carries only a rating name; the other fills the row
 * from a RatingItem and its place.
 */
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Forms.Ratings
{
	public class PlayerRatingItemContext : SimpleContext
    {
        public readonly StringProperty Points = new StringProperty();
        public readonly StringProperty Prize = new StringProperty();
        public readonly StringProperty PlaceNumber = new StringProperty();
	    public readonly UserNoteContext UserNote = new UserNoteContext();

        public readonly BoolProperty ShowCup = new BoolProperty();
        public readonly BoolProperty ShowPrize = new BoolProperty();
        public readonly BoolProperty ShowFirstPlaceCup = new BoolProperty();
        public readonly BoolProperty ShowSecondPlaceCup = new BoolProperty();
        public readonly BoolProperty ShowThirdPlaceCup = new BoolProperty();
        public readonly StringProperty RatingName = new StringProperty();

		public readonly BoolProperty ShowAttackIcon = new BoolProperty();
	    public readonly BoolProperty ShowDefenseIcon = new BoolProperty();
		public readonly BoolProperty ShowRobberIcon = new BoolProperty();
		public readonly BoolProperty ShowRaidIcon = new BoolProperty();

		public enum RatingIcon
		{ 
			Attack,
			Defense,
			Robber,
			Raid
		}
        
        public PlayerRatingItemContext(string ratingName)
        {
            RatingName.Set(ratingName);
        }

		public PlayerRatingItemContext(RatingItem item, int place)
        {
            SetCorrectPointsValue(item.Points);
            SetPlaceMode(place);
            UserNote.Set(item.EntityId);
            // The place number is set for every place, including places 1 to 3, where SetPlaceMode
            // has already set a cup.
            PlaceNumber.Set(place);
        }

	    /// <summary>
	    /// Above 1000 points, shows thousands with a k suffix and no rounding: 1500 gives 1.5k and
	    /// 1234 gives 1.234k. At 1000 or less, the plain number is shown.
	    /// </summary>
	    public void SetCorrectPointsValue(long points)
        {
            double convert = points;
            convert = convert / 1000;
            Points.Set(convert > 1 ? string.Format("{0}{1}", convert, "k") : string.Format("{0}", points));
        }

        /// <summary>
        /// Places 1 to 3 only turn on their cup flags, and any other place sets PlaceNumber. This
        /// class sets these flags to true and never clears them.
        /// </summary>
        public void SetPlaceMode(int place)
	    {
	        switch (place)
	        {
                case 1:
                    ShowFirstPlaceCup.Set(true);
                    ShowCup.Set(true);
	                break;
                case 2:
	                ShowSecondPlaceCup.Set(true);
                    ShowCup.Set(true);
	                break;
                case 3:
	                ShowThirdPlaceCup.Set(true);
                    ShowCup.Set(true);
	                break;
                default:
	                PlaceNumber.Set(place);
	                break;
            }
        }

        public void SetPrize(int prize)
        {
            ShowPrize.Set(true);
            Prize.Set(prize.ToString());
        }

		/// <summary>
		/// Each call turns on one icon flag and leaves the other flags as they were.
		/// </summary>
		public void SetRatingIcon(RatingIcon icon)
		{
			switch (icon)
			{
				case RatingIcon.Attack:
					ShowAttackIcon.Set(true);
					break;
				case RatingIcon.Defense:
					ShowDefenseIcon.Set(true);
					break;
				case RatingIcon.Robber:
					ShowRobberIcon.Set(true);
					break;
				case RatingIcon.Raid:
					ShowRaidIcon.Set(true);
					break;
			}
		}
	}
}
