using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticMobileData
	{
		[Json(Key = "r")]
		public LocalizedText[] ReleaseNotes;

		[Json(Key = "s")]
		public string AppStoreUrl;
	}
}
