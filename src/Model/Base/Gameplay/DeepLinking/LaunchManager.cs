/*
 * Routes launch parameters and deep-link URLs to handlers. Launch JSON becomes LaunchData, and its
 * URL goes to ProcessDeepLink. ProcessDeepLink picks a handler by the URI scheme registered in the
 * constructor. Game links are then parsed into DeepLinkData and passed to the receivers that
 * AddGameReceiver registered for their target, so receivers must be added before the link arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.Viber;
using Assets.Serialization;
using Assets.Model.Common.Logging;

namespace Assets.Model.Base.Gameplay.DeepLinking
{
	public class LaunchManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly Dictionary<string, Action<string>> _schemeActions = new Dictionary<string, Action<string>>();

		private readonly Dictionary<int, Action<DeepLinkData>> _requestsProcessing = new Dictionary<int, Action<DeepLinkData>>();
		public string RawData;

		public LaunchManager()
		{
			// The handler is looked up with Uri.Scheme, which Uri reports in lower case, against
			// these exact string keys.
			_schemeActions.Add(string.Format("pl{0}", BuildSettings.ApplicationId), ProcesssGameDeeplink);
			_schemeActions.Add(string.Format("vb{0}", BuildSettings.ViberAppId), ViberPlugin.OnLoginFinished);
		}

		public void ProcessLaunchParamsJson(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			var data = JsonC.FromJsonStr<LaunchData>(json);
			ProcessLaunchParams(data);
		}

		public void ProcessLaunchParams(LaunchData data)
		{
			if (data == null)
			{
				return;
			}
			Log.Info("Process launch params");
			// A server id takes the server-selection path, which still processes the URL.
			if (data.ServerId != null)
			{
				ProcessServerSelection(data);
			}
			else if (!string.IsNullOrEmpty(data.Url))
			{
				ProcessDeepLink(data.Url);
			}
		}

		public void ProcessDeepLink(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}
			RawData = url;
			// A malformed URL or a handler exception is logged, and the advertising report below
			// runs either way.
			try
			{
				var uri = new Uri(url);
				Action<string> action;
				if (_schemeActions.TryGetValue(uri.Scheme, out action))
				{
					action(url);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
			AppModel.Advertising.ReportDeeplinkLaunch();
			Log.Info("Deeplink was processed");
		}

		public void AddGameReceiver(DeepLinkTarget target, Action<DeepLinkData> action)
		{
			var id = (int)target;
			if (_requestsProcessing.ContainsKey(id))
			{
				// Several receivers for one target are chained into one multicast delegate and
				// called in the order they were added.
				_requestsProcessing[id] += action;
			}
			else
			{
				_requestsProcessing.Add(id, action);
			}
			Log.Info("Receiver was added");
		}

		private void ProcessServerSelection(LaunchData data)
		{
			Log.InfoFormat("Process server selection [server = {0}]", data.ServerId);
			if (!string.IsNullOrEmpty(data.Url))
			{
				ProcessDeepLink(data.Url);
			}
		}

		private void ProcesssGameDeeplink(string url)
		{
			var data = DeepLinkData.CreateFromUrlData(url);
			Action<DeepLinkData> action;
			// Links whose target has no receiver are ignored.
			if (_requestsProcessing.TryGetValue((int)data.Target, out action))
			{
				action(data);
			}
		}
	}
}
