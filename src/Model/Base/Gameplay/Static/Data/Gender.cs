namespace Assets.Model.Base.Gameplay.Static.Data
{
    /// <summary>
    /// Gender of a playable character.
    /// </summary>
    public enum Gender
    {
        Male = 0
    }
}
