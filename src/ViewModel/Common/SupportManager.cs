// Stand-in for the in-game support service (conversations, FAQ, push routing): no support SDK ships here.
using System.Reflection;
using Assets.Model;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Common.Navigation;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// Support entry points the screens call: the rate-the-app alert, the reply counter and the
	/// support conversation. With no support service the conversation and FAQ are only logged.
	/// </summary>
	public class SupportManager
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private const string DoNotShowRateKey = "Support_DoNotShowRateAlert";
		private const string NegativeResultsKey = "Support_RateNegativeResults";

		public readonly EventNoExcept OnReplayCountChange = new EventNoExcept();

		public int SupportReplyCount { get; private set; }

		public void Init()
		{
			SupportReplyCount = 0;
			OnReplayCountChange.Enqueue();
		}

		public void SetUserId(string userId)
		{
			Log.InfoFormat("Support user: {0}", userId);
		}

		public void LeaveBradcrumb(string breadcrumb)
		{
			// The trail goes to the console: through Log it would come back here.
			UnityEngine.Debug.Log(breadcrumb);
		}

		public void TokenProcessing(string deviceToken)
		{
			Log.InfoFormat("Support push token: {0}", deviceToken);
		}

		public void NotificationProcessing(string message)
		{
			Log.InfoFormat("Support notification: {0}", message);
		}

		public void ShowConversation()
		{
			Log.Warn("ShowConversation: no support service");
		}

		public void ShowFaqSection()
		{
			Log.Warn("ShowFaqSection: no support service");
		}

		/// <summary>
		/// Opens the rate popup when the server enables rating and the user has not declined it
		/// for good.
		/// </summary>
		public void TryShowReviewAlert()
		{
			var features = AppModel.Settings.Features;
			if (features == null || features.Rate == null || !features.Rate.Enabled) return;
			if (AppModel.Settings.Local.GetInt(DoNotShowRateKey) != 0) return;
			AppViewModel.Popups.Open(PopupType.AppRatePopup);
		}

		public void DoNotShowRateAlertAgain()
		{
			AppModel.Settings.Local.SetInt(DoNotShowRateKey, 1);
		}

		public void IncreaseNegativeResultsCounter()
		{
			var local = AppModel.Settings.Local;
			local.SetInt(NegativeResultsKey, local.GetInt(NegativeResultsKey) + 1);
		}

		public void OpenNativeStore()
		{
			UnityEngine.Application.OpenURL(Build.BuildSettings.UpdateUrl);
		}
	}
}
