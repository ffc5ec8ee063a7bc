namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary>
    /// Ability tree a dragon ability belongs to.
    /// </summary>
    public enum AbilityTreeId
    {
        Tree2 = 2
    }
}
