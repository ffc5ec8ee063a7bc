using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    public class ArtifactObjInfo : IUpdatable<ArtifactObjInfo>
    {
        [Json("s")]
        public ArtifactStorageId StorageId;

        [Json("c")]
        public DateTime Issued;

        public void Update(UserEditContext user, ArtifactObjInfo other)
        {
            StorageId = other.StorageId;
            Issued = other.Issued;
        }

        /// <summary>
        /// Uses the same multiply-by-397-then-xor pattern as the other info hashes.
        /// </summary>
        public int CalcHash()
        {
            return (StorageId.GetHashCode() * 397) ^ Issued.GetHashCode();
        }
    }
}
