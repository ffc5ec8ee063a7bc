/*
 * Requests a tournament rating for a league and entry count, optionally for one tournament
 * prototype, and stores the result under the all-time period.
 */
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Ratings;
using LsJson = Assets.Serialization.JsonAttribute;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
	public class GetTournamentRatingCmd : GameCmd<GetTournamentRatingCmd.Input, RatingOutput>
	{
		#region Nested

		#region Input

		public class Input
		{
			[LsJson("i")]
			public int? PrototypeId;

			[LsJson("l")]
			public int League;

			[LsJson("c")]
			public int Count;
		}

		#endregion // Input

		#endregion // Nested

		/// <summary>
		/// Without prototypeId, the PrototypeId field is sent as null.
		/// </summary>
		public GetTournamentRatingCmd(int league, int count, int? prototypeId = null)
		{
			Init("Rating.GetTournamentRating", new Input
			{
				PrototypeId = prototypeId,
				League = league,
				Count = count
			});
		}

		protected override void OnOk(RatingOutput result)
		{
			// Tournament results go in the AllTime slot, as the other top commands do.
			AppModel.Ratings.Update(RatingPeriod.AllTime, result);
		}

	}
}
