/*
 * Adds a LogScreen extension to AnalyticsManager that logs a form type as a screen name. The
 * switch in GetScreenName maps every type to its enum name, and an empty result falls back to that
 * name with a warning.
 */
namespace Assets.ViewModel.Base.Common
{
	using System.Reflection;

	using Dependencies.Logging;

	using Model.Base.Common.Analytics;

	public static class FormsAnalytics
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	
		private static string GetScreenName(FormType type, object state = null)
		{
			string screen;

			switch (type)
			{
				default:
					screen = type.ToString();
					break;
			}

			return screen;
		}

		public static void LogScreen(this AnalyticsManager manager, FormType type, object state = null)
		{
			string name = GetScreenName(type, state);
			if (string.IsNullOrEmpty(name))
			{
				Log.Warn("Empty screen name");
				name = type.ToString();
			}

			manager.LogScreen(name);
		}
	}
}
