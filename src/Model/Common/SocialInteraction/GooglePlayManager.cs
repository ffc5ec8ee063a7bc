/*
 * Wraps GoogleGamesPlugin for sign-in, sign-out, leaderboard scores and achievement progress, and
 * tracks whether the user is signed in. Init registers a logout handler with the plugin. TryLogin
 * and ForceLogin both route the plugin result through LoginCallback, which sets IsAuthenticated,
 * and each change of that flag calls OnLoginStatusChaged.Enqueue. Reports and the achievements
 * screen are skipped while signed out. Achievement progress is filtered against a locked cache of
 * last-sent values, and both the explicit Logout and the plugin's own logout callback clear that
 * cache and reset the flag.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Social.GooglePlayGames;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Model.Common.SocialInteraction
{
	public class GooglePlayManager
	{
		private volatile bool _isAuthenticated;
		private readonly Dictionary<SocialManager.Boadrs, string> _boardIds;
		public UserEvent OnLoginStatusChaged = new UserEvent("GooglePlayManager.OnLoginStatusChaged");

		private readonly Dictionary<string, int> _achievementsCache = new Dictionary<string, int>();

		public GooglePlayManager()
		{
			#region _boardIds

			_boardIds = new Dictionary<SocialManager.Boadrs, string>
			            {
			            	{SocialManager.Boadrs.Attack, "GOOGLE_PLAY_LEADERBOARD_ID_ATTACK"},
			            	{SocialManager.Boadrs.Defence, "GOOGLE_PLAY_LEADERBOARD_ID_DEFENCE"},
			            	{SocialManager.Boadrs.Robbery, "GOOGLE_PLAY_LEADERBOARD_ID_ROBBERY"},
			            	{SocialManager.Boadrs.RaidLocation, "GOOGLE_PLAY_LEADERBOARD_ID_RAID_LOCATION"},
			            	{SocialManager.Boadrs.Experience, "GOOGLE_PLAY_LEADERBOARD_ID_EXPERIENCE"}
			            };

			#endregion
		}

		public bool IsSupported
		{
			get { return GoogleGamesPlugin.IsActive; }
		}

		public bool IsAuthenticated
		{
			get { return _isAuthenticated; }
			// Calls OnLoginStatusChaged.Enqueue only on a real change. A failed login while
			// already signed out raises nothing, while signing in and then out raises it twice.
			private set
			{
				if (_isAuthenticated == value)
				{
					return;
				}
				_isAuthenticated = value;
				OnLoginStatusChaged.Enqueue();
			}
		}

		public void Init()
		{
			// InternalLogoutCallback is handed to the plugin here, so sign-outs started from the
			// plugin side still clear the cache and the flag.
			GoogleGamesPlugin.Init(InternalLogoutCallback);
		}

		public void TryLogin()
		{
			GoogleGamesPlugin.Login(false, LoginCallback);
		}

		public void ForceLogin(System.Action<bool> callback)
		{
			// LoginCallback runs first, so the caller's callback already sees the updated
			// IsAuthenticated. A null callback is allowed.
			GoogleGamesPlugin.Login(true, success =>
			                              {
			                              	LoginCallback(success);
			                              	if (callback != null)
			                              	{
			                              		callback(success);
			                              	}
			                              });
		}

		public void Logout()
		{
			// The flag and the cache are reset right after the plugin call, without waiting for
			// any plugin result.
			GoogleGamesPlugin.Logout();
			OnLogout();
		}

		public void ShowAchievements()
		{
			if (!IsAuthenticated)
			{
				return;
			}

			GoogleGamesPlugin.ShowAchievements();
		}

		public void ReportScore(Dictionary<SocialManager.Boadrs, long> scores)
		{
			if (!IsAuthenticated)
			{
				return;
			}

			// Each board is reported with its own plugin call and no result callback. A board
			// missing from _boardIds throws partway through, after the earlier boards have been
			// sent.
			foreach (var score in scores)
			{
				GoogleGamesPlugin.ReportRaiting(_boardIds[score.Key], score.Value);
			}
		}

		/// <summary>
		/// Uses the same change filter as the Game Center path: entries equal to the cached value
		/// are removed from the caller's dictionary, and the rest are cached before sending. No
		/// failure result comes back on this path, so a cached value stays until Clear, which both
		/// Logout and the plugin logout callback trigger.
		/// </summary>
		public void ReportAchievement(Dictionary<string, int> achievementsProgress)
		{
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
				foreach (var pair in _achievementsCache)
				{
					var key = pair.Key;
					int value;
					if (achievementsProgress.TryGetValue(key, out value) && value == pair.Value)
					{
						achievementsProgress.Remove(key);
					}
				}

				foreach (var pair in achievementsProgress)
				{
					_achievementsCache[pair.Key] = pair.Value;
				}
			}

			if (achievementsProgress.Count == 0)
			{
				return;
			}

			AppModel.MainThread.DispatchOrEnqueue("SocialManager_GooglePlayGamesManager_ReportAchievement", () =>
			                                                                                       {
			                                                                                       	foreach (var achievementProgress in achievementsProgress)
			                                                                                       	{
			                                                                                       		Log.InfoFormat(
			                                                                                       			"Report GooglePlay achievement: [AchievementKey={0}] [Progress={1}]",
			                                                                                       			achievementProgress.Key,
			                                                                                       			achievementProgress.Value);
			                                                                                       		GoogleGamesPlugin.ReportAchievements(achievementProgress.Key, achievementProgress.Value);
			                                                                                       	}
			                                                                                       });
		}

		public void Clear()
		{
			lock (_achievementsCache)
			{
				_achievementsCache.Clear();
			}
		}

		private void LoginCallback(bool success)
		{
			if (success)
			{
				Log.InfoFormat("GooglePlayGames auth success: [UserName={0}]", GoogleGamesPlugin.AccountName);
				IsAuthenticated = true;
			}
			else
			{
				Log.Warn("GooglePlayGames auth failed!");
				IsAuthenticated = false;
			}
		}

		/// <summary>
		/// Shared by Logout and the plugin-initiated path, so both leave the same state: an empty
		/// cache and a signed-out flag.
		/// </summary>
		private void OnLogout()
		{
			Clear();
			IsAuthenticated = false;
		}

		private void InternalLogoutCallback()
		{
			Log.Info("GooglePlayGames logount via native UI");
			OnLogout();
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
