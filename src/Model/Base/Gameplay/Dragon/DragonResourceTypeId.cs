namespace Assets.Model.Base.Gameplay.Dragon
{
    /// <summary>
    /// The dragon's own resources.
    /// </summary>
    public enum DragonResourceTypeId
    {
        Ruby = 1,
        Jade = 2,
        Opal = 3
    }
}
