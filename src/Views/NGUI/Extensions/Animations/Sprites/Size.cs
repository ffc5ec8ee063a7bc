namespace Assets.Views.NGUI.Extensions.Animations.Sprites
{
    /// <summary>
    /// The atlas image size in the JSON meta block; nothing reads its fields yet.
    /// </summary>
    public class Size
    {
    }
}
