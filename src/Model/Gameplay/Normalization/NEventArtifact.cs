/*
 * Handles an artifact's expiry after resources are advanced to the event time. It removes the
 * artifact from the user's collection and its layout slot, and recalculates construction
 * acceleration when the artifact sat in active storage.
 */
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventArtifact : NEvent
    {
        private readonly SceneObject _artifact;

        public NEventArtifact(SceneObject artifact, System.DateTime time) : base(time)
        {
            _artifact = artifact;
        }
        protected override void PostProcess(UserEditContext cx, System.DateTime fromTime)
        {
            if (_artifact.ArtifactInfo.StorageId == ArtifactStorageId.None ||
                _artifact.ArtifactInfo.StorageId == ArtifactStorageId.Storage)
            {
                Log.WarnFormat("Event fired for non-active or non-temporary artifact {0} for {1}", _artifact.Id, cx.Id);
            }
            // Removal still happens after the warning, so an unexpected storage state clears the
            // artifact too.
            DestroyArtifact(cx.ArtifactData);
            // Only active artifacts change construction acceleration, so only those trigger a
            // recalculation.
            if(_artifact.ArtifactInfo.StorageId == ArtifactStorageId.Active)
                cx.ConstructionData.UpdateAcceleration(cx, Time);
        }

        /// <summary>
        /// Deletes by id and zeroes only the first matching layout slot, keeping the layout's
        /// length and other positions; an absent id leaves the layout unchanged.
        /// </summary>
        private void DestroyArtifact(Artifacts.UserArtifactData artifactData)
        {
            artifactData.Artifacts.Remove(_artifact.Id);
            var list = artifactData.ArtifactsLayout;
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i] == _artifact.Id)
                {
                    list[i] = 0;
                    return;
                }
            }
        }
    }
}
