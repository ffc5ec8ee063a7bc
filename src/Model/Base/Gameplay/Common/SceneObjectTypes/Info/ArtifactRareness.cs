namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Contains all possible artifact rareness values.
    /// </summary>
    public enum ArtifactRareness
    {
        /// <summary>
        /// 0 REGULAR artifact rareness.
        /// </summary>
        Regular = 0,

        /// <summary>
        /// 1 RARE artifact rareness.
        /// </summary>
        Rare = 1,

        /// <summary>
        /// 2 UNIQUE artifact rareness.
        /// </summary>
        Unique = 2,

        /// <summary>
        /// 3 SET artifact rareness.
        /// </summary>
        Set = 3
    }
}
