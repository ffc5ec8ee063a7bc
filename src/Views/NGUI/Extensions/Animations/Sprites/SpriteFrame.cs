namespace Assets.Views.NGUI.Extensions.Animations.Sprites
{
    /// <summary>
    /// One frame of the atlas JSON; AnimationAtlas sets FrameIndex from the frame's key and sorts
    /// an animation's frames by it.
    /// </summary>
    public class SpriteFrame
    {
        public int FrameIndex;
    }
}
