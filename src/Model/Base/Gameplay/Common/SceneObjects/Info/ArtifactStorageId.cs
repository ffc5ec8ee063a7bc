namespace Assets.Model.Base.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// Contains all possible artifact storage ids.
    /// </summary>
    public enum ArtifactStorageId
    {
        /// <summary>
        /// -1 No existing artifact storage.
        /// </summary>
        None = -1,

        /// <summary>
        /// 0 Storage, which contain artifacts, which are currently used at the buildings or units.
        /// </summary>
        Active = 0,

        /// <summary>
        /// 1 Temporary storage, which contain artifacts, which was removed from the buildings or units, but the player does not selected new artifact for yet.
        /// </summary>
        TemporaryStorage = 1,

        /// <summary>
        /// 2 The storage contained artifacts, which are not used at the buildings or units.
        /// </summary>
        Storage = 2,
    }
}
