namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum BuildingGroupId
    {
        /// <summary>
        /// Groups are numbered 0..9 implicitly, so inserting one shifts every later value. Hidden
        /// is fixed at 100.
        /// </summary>
        Administrative,
        Military,
        Defensive,
        Resource,
        DecorForSector,
        DecorForWalls,
        DecorForSectorAndWalls,
        DecorForLand,
        BlackMarket,
        // Fake's number is this build's choice (no copy holds it).
        Fake,
        Hidden = 100
    }
}
