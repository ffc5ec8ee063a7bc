namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    /// <summary>
    /// Type ids that the model singles out by name. The main base (800) never takes a worker slot.
    /// </summary>
    public static class SceneObjectTypeId
    {
        public const int MainBase = 800;
        public const int CommandCentre = BuildingTypeId.BuildingIdCommandCenter;
    }
}
