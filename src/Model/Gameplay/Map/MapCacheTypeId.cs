/*
 * Two map cache kinds: Map is 0 and TowersMap is 1.
 */
namespace Assets.Model.Gameplay.Map
{
	public enum MapCacheTypeId
	{
		Map,

		TowersMap
	}
}
