/*
 * Exposes a settable integer Depth.
 */
namespace Assets.Views.Controls.MainScene.Sector.Building
{
    public interface IDepthProperty
    {
        int Depth { get; set; }
    }
}
