/*
 * Launch parameters read from JSON: an optional server id and a URL.
 */
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.DeepLinking
{
	public class LaunchData
	{
		[JsonAttribute("s")]
		public int? ServerId;

		[JsonAttribute("u")]
		public string Url;
	}
}
