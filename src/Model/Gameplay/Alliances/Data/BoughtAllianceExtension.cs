/*
 * Pairs an alliance id with the id of an extension bought for it.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Data
{
	public class BoughtAllianceExtension
	{
		[Json("a")] public long AllianceId;
		[Json("i")] public int ExtensionId;

		public BoughtAllianceExtension()
		{
		}
	}
}
