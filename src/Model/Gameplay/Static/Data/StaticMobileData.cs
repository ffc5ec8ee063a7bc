/*
 * Holds release notes and an app store link read from JSON.
 */
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
	public class StaticMobileData
	{
		[Json("r")]
		public LocalizedText[] ReleaseNotes;

		[Json("s")]
		public string AppStoreUrl;
	}
}
