/*
 * Gives leveled type data one shared shape, so a single lookup maps a 1-based level to its entry,
 * with level 1 at index 0.
 */
namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public interface ILeveledTypeInfo<out TLevelInfo>
        where TLevelInfo : class
    {
        TLevelInfo[] LevelInfos { get; }
    }

    public static class LeveledTypeInfoExtensions
    {
        public static T GetLevelInfo<T>(this ILeveledTypeInfo<T> info, int level)
            where T : class
        {
            // Levels outside 1 to Length give null; with three levels, level 3 reads index 2,
            // while level 0 and level 4 both return null.
            if (level < 1 || level > info.LevelInfos.Length)
            {
                return null;
            }

            return info.LevelInfos[level - 1];
        }
    }
}
