namespace Assets.ViewModel.Base.Common.Misc
{
    /// <summary>
    /// Kinds of garrison row that LocationsHelper looks for: a leader's row, and neighbours' rows
    /// that are dropped when a leader's row is present.
    /// </summary>
    public enum TroopsUsageTypeId
    {
        // The numbers are this build's choice (no copy holds them); they lie outside
        // TroopInSectorItemContext.UsageType, whose value UsageTypeId holds.
        Leader = 100,
        Neighbor = 101
    }
}
