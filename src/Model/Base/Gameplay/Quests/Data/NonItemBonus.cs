namespace Assets.Model.Base.Gameplay.Quests.Data
{
    /// <summary>
    /// Enumerates kinds of non-item bonuses for usage in quests
    /// </summary>
    public enum NonItemBonus
    {
        /// <summary>
        /// 4 Bigger values stand for bonuses non compatible with old versions
        /// </summary>
        Protection = 4,

        /// <summary>
        /// Automatic PVE protection.
        /// </summary>
        TroopsAutoHideToBunker,
    }
}
