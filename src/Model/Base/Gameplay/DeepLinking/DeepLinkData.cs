/*
 * Turns a deep-link URL's query string into the values game receivers read: target, form target,
 * battle id, two email values and two flags.
 */
using Assets.Dependencies.Helpers;
using Assets.Dependencies.Logging;

namespace Assets.Model.Base.Gameplay.DeepLinking
{
	public class DeepLinkData
	{
		public DeepLinkTarget Target;
		public int FormTarget;
		public string BattleId;
		
		public string CurrentEmail;
		public string NewEmail;

		public bool Restart;
		public bool ClearPassword;

		public static DeepLinkData CreateFromUrlData(string url)
		{
			var ps = UrlProcessing.ParseQueryString(url);
			var data = new DeepLinkData();
			string strVal = null;
			// A missing or non-numeric t leaves Target at its default.
			if (!string.IsNullOrEmpty(strVal = ps.Get("t")))
			{
				int target;
				if (int.TryParse(strVal, out target))
				{
					data.Target = (DeepLinkTarget)target;
				}
			}
			if (!string.IsNullOrEmpty(strVal = ps.Get("f")))
			{
				// When f is not an integer, TryParse leaves FormTarget at 0.
				int.TryParse(strVal, out data.FormTarget);
			}
			data.BattleId = ps.Get("b");
			data.CurrentEmail = ps.Get("c");
			data.NewEmail = ps.Get("e");
			// These flags are true whenever the parameter is present with any non-empty value.
			data.Restart = !string.IsNullOrEmpty(ps.Get("r"));
			data.ClearPassword = !string.IsNullOrEmpty(ps.Get("rp"));

			return data;
		}
	}
}
