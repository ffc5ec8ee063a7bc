/*
 * Two ratings tabs each run one server command and build a list of RatingItemContext rows from its
 * reply. The leaderboard tab asks for the all-time top by alliance level. The join tab asks for
 * alliances that fit the user's level. Each shows its overlay when the command starts and clears
 * it on success or error.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Ratings
{
	/// <summary>
	/// Alliance leaderboard tab: loads the top alliances by level and lists them with their places.
	/// </summary>
	public class AlliancesDataContext : SimpleContext
	{
		public readonly Collection<RatingItemContext> RatingItems = new Collection<RatingItemContext>();
		public readonly BoolProperty NoRatingsMessage = new BoolProperty();
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		private const int RatingsCount = 50;

		public event Action OnJoinInited;

		public void LoadRatings()
		{
			LoadRatings(false, false, false);
		}

		public void LoadRatings(bool showOwn, bool userHasAlliance)
		{
			LoadRatings(showOwn, userHasAlliance, false);
		}

		public void LoadRatings(bool showOwn, bool userHasAlliance, bool fromRatings)
		{
			new GetRatingTopCmd(RatingType.AllianceLevel, RatingPeriod.AllTime, 0, 0, 0, RatingsCount)
				.IfOk(cmd =>
				{
					var items = ((GetRatingTopCmd)cmd).Response.Dto.TopItems;
					// Places count from 1 in order of descending points, not in the order the
					// server sent. Items with 900, 1200 and 500 points become places 2, 1 and 3.
					var place = 1;
					// With no TopItems, null is handed to RatingItems.Set. The empty-list message
					// then follows from the resulting Count.
					RatingItems.Set(items == null
						? null
						: items.OrderByDescending(i => i.Points).Select(i =>
						{
							var context = new RatingItemContext();
							context.Set(i, place++, false, null);
							return context;
						}).ToList());
					NoRatingsMessage.Set(RatingItems.Count == 0);
					ShowOverlay.Set(false);
				})
				.IfStarting(s => ShowOverlay.Set(true))
				.IfError(e => ShowOverlay.Set(false))
				.Execute();
		}
	}

	/// <summary>
	/// Join tab: lists alliances that accept the user right away.
	/// </summary>
	public class EnterImmediatelyTabContext : SimpleContext
	{
		public readonly Collection<RatingItemContext> Alliances = new Collection<RatingItemContext>();
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		private const int AlliancesCount = 20;

		public event Action OnJoinInited;

		public void LoadAlliances()
		{
			int level;
			// The level is read once, before the command, and sent as its first argument.
			using (var user = AppModel.ReadUserOrUseCurrent())
				level = user.Experience.Level;

			new FindAppropriateAlliancesCmd(level, AllianceLanguage.None, 0, AlliancesCount)
				.IfOk(cmd =>
				{
					var found = ((FindAppropriateAlliancesCmd)cmd).Response.Dto.AllianceSearchItems;
					// The reply carries only alliance ids. Each row is filled from the user
					// context opened here, and that context stays open until ToList has built
					// every row.
					using (var user = AppModel.ReadUser())
						Alliances.Set(found == null
							? null
							: found.Select(i =>
							{
								var context = new RatingItemContext();
								context.Set(user, i.AllianceId);
								return context;
							}).ToList());
					ShowOverlay.Set(false);
				})
				.IfStarting(s => ShowOverlay.Set(true))
				.IfError(e => ShowOverlay.Set(false))
				.Execute();
		}
	}
}
