/*
 * Owns one manager per social service and fans common operations out to them. Init and Clear reach
 * all four managers, while Login reaches only the Game Center and Google Play sign-ins.
 * Leaderboard scores go through ReportRaitings, which drops batches with nothing to report. It
 * then hands the whole batch, on the main thread, to both the Game Center and the Google Play
 * managers, and each of those checks its own sign-in state.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Social.GameCenter;
using Assets.Model.Common.SocialInteraction.Facebook;

namespace Assets.Model.Common.SocialInteraction
{
	public class SocialManager
	{
		/// <summary>
		/// Board ids used as keys by both platform managers, whose tables map every member of this
		/// enum.
		/// </summary>
		public enum Boadrs
		{
			Attack,
			Defence,
			Robbery,
			RaidLocation,
			Experience,
		}

		public readonly GameCenterManager GameCenter = new GameCenterManager();
		public readonly GooglePlayManager GooglePlay = new GooglePlayManager();
		public readonly FacebookManager Facebook = new FacebookManager();
		public readonly Base.Common.SocialInteraction.Viber.ViberManager Viber = new Base.Common.SocialInteraction.Viber.ViberManager();

		public void Init()
		{
			// Game Center needs no init step.
			GooglePlay.Init();
			Facebook.Init();
			Viber.Init();
		}

		public void Login()
		{
			GameCenter.Login();
			GooglePlay.TryLogin();
		}

		public void ReportRaiting(Boadrs board, long score)
		{
			// Wraps a single score so it passes the same filters, so for example a score of 0 is
			// never reported.
			ReportRaitings(new Dictionary<Boadrs, long> {{board, score}});
		}

		public void ReportRaitings(Dictionary<Boadrs, long> scores)
		{
			if (scores == null || scores.Count == 0)
			{
				return;
			}

			// The batch goes on if any value is non-zero, and then the zero entries go along too:
			// {Attack:0, Defence:5} sends both scores.
			var isEmpty = true;
			foreach (var pair in scores)
			{
				if (pair.Value != 0)
				{
					isEmpty = false;
					break;
				}
			}

			if (isEmpty)
			{
				return;
			}

			// Runs inline when already on the main thread, otherwise it is queued. The scores
			// dictionary is captured by reference.
			AppModel.MainThread.DispatchOrEnqueue("SocialManager_ReportBoardsStatistic", () =>
			                                                                    {
			                                                                    	foreach (var pair in scores)
			                                                                    	{
			                                                                    		Log.InfoFormat("Report raiting: [Board={0}] [Score={1}]",
			                                                                    		               pair.Key.ToString(), pair.Value);
			                                                                    	}

			                                                                    	GameCenter.ReportScore(scores);
			                                                                    	GooglePlay.ReportScore(scores);
			                                                                    });
		}

		public void Clear()
		{
			GameCenter.Clear();
			GooglePlay.Clear();
			Facebook.Clear();
			Viber.Clear();
		}

		private static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
