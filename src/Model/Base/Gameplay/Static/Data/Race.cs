namespace Assets.Model.Base.Gameplay.Static.Data
{
    /// <summary>
    /// Race of a playable character.
    /// </summary>
    public enum Race
    {
        Human = 0,
        Elf = 1,
        Orc = 2
    }
}
