namespace Assets.Model.Base.Gameplay.Alliances.Cities.Commands
{
    /// <summary>
    /// Sort key of an alliance city search, sent to the server as a number.
    /// </summary>
    public enum OrderTypeId
    {
    }
}
