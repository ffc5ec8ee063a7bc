namespace Assets.Model.Base.Gameplay.Bluelight.Data
{
    /// <summary>
    /// State of a bluelight offer.
    /// </summary>
    public enum BluelightStateId
    {
        Closed = 1
    }
}
