/*
 * Extends AnalyticsManager with LogScreen, which reports a form under a screen name taken from the
 * ToString text of the FormType value. An empty name is logged as a warning and replaced with that
 * same text before the manager logs it.
 */
using System.Reflection;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// Аналитика экранов
	/// </summary>
	public static class FormsAnalytics
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static string GetScreenName(FormType type, object state = null)
		{
			var screenName = type.ToString();
			return screenName;
		}

		public static void LogScreen(this AnalyticsManager manager, FormType type, object state = null)
		{
			string screenName = GetScreenName(type, state);
			if (string.IsNullOrEmpty(screenName))
			{
				Log.Warn("Empty screen name");
				screenName = type.ToString();
			}
			manager.LogScreen(screenName);
		}
	}
}
