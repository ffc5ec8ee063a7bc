/*
 * Wraps the GameCenterPlugin calls for sign-in, leaderboard scores and achievement progress. Every
 * report, and the achievements screen, is skipped unless the Login callback has set the sign-in
 * flag. Scores arrive keyed by SocialManager.Boadrs and are translated to plugin board ids through
 * a fixed table. Achievement reports pass through a per-key cache of the last progress sent, so
 * unchanged values are dropped, and the plugin call itself runs through AppModel.MainThread. Both
 * callers and the plugin's failure callbacks touch the cache, so each access to it locks on the
 * dictionary, and Clear empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Social.GameCenter;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Model.Common.SocialInteraction
{
	public class GameCenterManager
	{
		/// <summary>
		/// Volatile, so a write from the login callback is seen by readers on other threads without
		/// a lock.
		/// </summary>
		private volatile bool _isAuthenticated;
		/// <summary>
		/// Holds the last progress value reported for each achievement key. Access is guarded by
		/// locking on this dictionary, because failure callbacks also remove entries from it.
		/// </summary>
		private readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();
		/// <summary>
		/// Maps each of the five boards to its plugin board id. ReportScore indexes this table
		/// directly, so a board missing from it would throw KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<SocialManager.Boadrs, string> _boardIds;

		public GameCenterManager()
		{
			#region BoardIds

			_boardIds = new Dictionary<SocialManager.Boadrs, string>
			            {
			            	{SocialManager.Boadrs.Attack, "SF_rank_off_1"},
			            	{SocialManager.Boadrs.Defence, "SF_rank_def_2"},
			            	{SocialManager.Boadrs.Robbery, "SF_rank_raid_3"},
			            	{SocialManager.Boadrs.RaidLocation, "SF_rank_bg_4"},
			            	{SocialManager.Boadrs.Experience, "SF_rank_xp_5"},
			            };

			#endregion
		}

		public bool IsAuthenticated
		{
			get { return _isAuthenticated; }
		}

		public void Login()
		{
			// Sign-in state changes only inside this callback. Until it runs, IsAuthenticated
			// keeps its previous value (false at start), so reports made meanwhile are dropped.
			GameCenterPlugin.Login(success =>
			                       {
			                       	if (success)
			                       	{
			                       		_isAuthenticated = true;
			                       		Log.InfoFormat("GameCenter auth success: [UserId={0}] [Name={1}]",
			                       		               GameCenterPlugin.GetUserId(),
			                       		               GameCenterPlugin.GetUserName());
			                       	}
			                       	else
			                       	{
			                       		_isAuthenticated = false;
			                       		Log.Warn("GameCenter auth failed!");
			                       	}
			                       });
		}

		public void ShowAchievements()
		{
			if (!IsAuthenticated)
			{
				return;
			}

			GameCenterPlugin.ShowAchievements();
		}

		public void ReportScore(Dictionary<SocialManager.Boadrs, long> scores)
		{
			if (!IsAuthenticated)
			{
				return;
			}

			// Rekeys the scores by plugin board id. The table maps boards one to one, so no
			// duplicate keys reach ToDictionary.
			var reportData = scores.ToDictionary(pair => _boardIds[pair.Key], pair => pair.Value);
			// One callback covers the whole batch, so a failure can't be traced to a single board.
			GameCenterPlugin.ReportScore(reportData, success =>
			                                         {
			                                         	if (!success)
			                                         	{
			                                         		Log.WarnFormat("GameCenter: Some raiting reporting failed");
			                                         	}
			                                         });
		}

		/// <summary>
		/// Sends only changed progress. The caller's dictionary is edited in place: each entry
		/// whose value equals the cached one is removed, and the remaining entries are written to
		/// the cache before sending. Example: cache {A:50, B:100} and input {A:50, B:80, C:10}
		/// leave {B:80, C:10} to send, and the cache becomes {A:50, B:80, C:10}.
		/// </summary>
		public void ReportAchievement(Dictionary<string, int> achievementsProgress)
		{
			// Checked before the cache is touched, so progress given while signed out is neither
			// sent nor cached.
			if (!IsAuthenticated)
			{
				return;
			}

			if (achievementsProgress == null || achievementsProgress.Count == 0)
			{
				return;
			}

			lock (_achievementsCache)
			{
				// Removing entries from the input while iterating the cache is allowed, since only
				// the collection being enumerated must stay unchanged.
				foreach (var pair in _achievementsCache)
				{
					var key = pair.Key;
					int value;
					if (achievementsProgress.TryGetValue(key, out value) && value == pair.Value)
					{
						achievementsProgress.Remove(key);
					}
				}

				// The cache is updated before the send is dispatched, so an identical second call
				// that arrives before the plugin answers is already filtered out.
				foreach (var pair in achievementsProgress)
				{
					_achievementsCache[pair.Key] = pair.Value;
				}
			}

			if (achievementsProgress.Count == 0)
			{
				return;
			}

			// Runs at once on the main thread or is queued to it. The lambda keeps a reference to
			// the filtered dictionary rather than a copy.
			AppModel.MainThread.DispatchOrEnqueue("SocialManager_GameCenterManager_ReportAchievement", () =>
			                                                                                  {
			                                                                                  	foreach (var achievementProgress in achievementsProgress)
			                                                                                  	{
			                                                                                  		Log.InfoFormat(
			                                                                                  			"Report GC achievement: [AchievementKey={0}] [Progress={1}]",
			                                                                                  			achievementProgress.Key,
			                                                                                  			achievementProgress.Value);
			                                                                                  	}

			                                                                                  	var reportData = achievementsProgress.Select(
			                                                                                  		pair => new GameCenterPlugin.AchievementProgress
			                                                                                  		        {
			                                                                                  		        	Key = pair.Key,
			                                                                                  		        	Progress = pair.Value,
			                                                                                  		        	ResultCallback = success =>
			                                                                                  		        	                 {
			                                                                                  		        	                 	if (success)
			                                                                                  		        	                 	{
			                                                                                  		        	                 		return;
			                                                                                  		        	                 	}

			                                                                                  		        	                 	Log.WarnFormat(
			                                                                                  		        	                 		"Achievement reporting failed: [AchievementKey={0}] [Progress={1}]",
			                                                                                  		        	                 		pair.Key,
			                                                                                  		        	                 		pair.Value);
			                                                                                  		        	                 	// Evicting the key on failure lets the next report
			                                                                                  		        	                 	// of the same value pass the filter and be sent
			                                                                                  		        	                 	// again.
			                                                                                  		        	                 	lock (_achievementsCache)
			                                                                                  		        	                 	{
			                                                                                  		        	                 		_achievementsCache.Remove(pair.Key);
			                                                                                  		        	                 	}
			                                                                                  		        	                 }
			                                                                                  		        });
			                                                                                  	GameCenterPlugin.ReportAchievements(reportData);
			                                                                                  });
		}

		public void Clear()
		{
			lock (_achievementsCache)
			{
				_achievementsCache.Clear();
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
