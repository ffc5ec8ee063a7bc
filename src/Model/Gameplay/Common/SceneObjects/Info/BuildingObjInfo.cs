using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    public class BuildingObjInfo : IUpdatable<BuildingObjInfo>
    {
        [Json("b")] public bool Broken;
        [Json("s")] public Resources LocalStorage;
        [Json("c")] public DateTime? LastTimeCollected;

        /// <summary>
        /// LocalStorage is a reference type, so after this both objects share one Resources
        /// instance.
        /// </summary>
        public void Update(UserEditContext user, BuildingObjInfo other)
        {
            Broken = other.Broken;
            LocalStorage = other.LocalStorage;
            LastTimeCollected = other.LastTimeCollected;
        }

        public int CalcHash()
        {
            var result = Broken.GetHashCode();

            // A null storage adds 0. A null LastTimeCollected also hashes to 0, as
            // Nullable.GetHashCode does.
            result = (result*397) ^ (LocalStorage != null ? LocalStorage.GetHashCode() : 0);
            result = (result*397) ^ LastTimeCollected.GetHashCode();
            
            return result;
        }
    }
}
