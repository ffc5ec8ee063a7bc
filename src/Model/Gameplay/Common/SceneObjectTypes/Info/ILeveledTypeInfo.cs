/*
 * Read-only per-level info array; the out T lets it serve where a base-class T is expected.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
	public interface ILeveledTypeInfo<out T> where T : class
	{
		[Json("lc")]
		T[] LevelInfos
		{
			get;
		}
	}
}
