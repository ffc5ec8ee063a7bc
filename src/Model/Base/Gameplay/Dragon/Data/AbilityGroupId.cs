namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary>
    /// Group of a dragon ability.
    /// </summary>
    public enum AbilityGroupId
    {
        Slot = 1,
        Vip = 2
    }
}
