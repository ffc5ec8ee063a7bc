namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary>
    /// Effect of a dragon ability; the Instantly kinds give their reward once, at activation.
    /// </summary>
    public enum AbilityEffectTypeId
    {
        None = 0,
        MoneyInstantly = 1,
        TitaniteInstantly = 2,
        UraniumInstantly = 3,
        TroopsInstantly = 4
    }
}
