namespace Assets.Model.Base.Gameplay.Map
{
    /// <summary>
    /// State of the user's place on the map: locked, free to take, taken, or moving (teleport in progress).
    /// </summary>
    public enum MapStateId
    {
        InactiveLocked = 0,
        InactiveFree = 1,
        Active = 2,
        ActiveMoving = 3
    }
}
