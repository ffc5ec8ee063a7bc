using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// SceneObject.Level reports 0 whenever this block is set.
    /// </summary>
    public class TroopsObjInfo : IUpdatable<TroopsObjInfo>
    {
        [Json("c")] public long Count;

        public void Update(UserEditContext user, TroopsObjInfo other)
        {
            Count = other.Count;
        }

        public int CalcHash()
        {
            return Count.GetHashCode();
        }
    }
}
