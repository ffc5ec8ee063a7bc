namespace Assets.Model.Base.Gameplay.DeepLinking
{
    /// <summary>
    /// Target of a deep link, read as a number from the link's t parameter.
    /// </summary>
    public enum DeepLinkTarget
    {
    }
}
