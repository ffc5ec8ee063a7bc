/*
 * Exposes an entity's key; TKey is covariant because it is only returned.
 */
namespace Assets.Model.Base.Common.Collections
{
    public interface ICacheEntity<out TKey>
    {
        TKey Key { get; }
    }
}
