namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Contains all possible artifact kind ids.
    /// </summary>
    public enum ArtifactKindId
    {
        /// <summary>
        /// 0 Defensive artifact kind id.
        /// </summary>
        Defensive = 0,

        /// <summary>
        /// 1 Attacking artifact kind id.
        /// </summary>
        Attacking = 1,

        /// <summary>
        /// 2 Industrial artifact kind id.
        /// </summary>
        Industrial = 2,
    }
}
