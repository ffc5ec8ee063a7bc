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
    }
}
