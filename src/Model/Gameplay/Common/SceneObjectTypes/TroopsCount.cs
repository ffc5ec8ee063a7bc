namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    /// <summary>
    /// Troops of one type as a report or a list shows them: how many there are and, in a battle
    /// report, how many were lost. Null means not known.
    /// </summary>
    public class TroopsCount
    {
        public long? TotalCount;
        public long? LooseCount;

        /// <summary>
        /// Counts of the same troops from two lists added up; a count not known on either side
        /// stays unknown.
        /// </summary>
        public static TroopsCount operator +(TroopsCount a, TroopsCount b)
        {
            return new TroopsCount { TotalCount = a.TotalCount + b.TotalCount, LooseCount = a.LooseCount + b.LooseCount };
        }
    }
}
