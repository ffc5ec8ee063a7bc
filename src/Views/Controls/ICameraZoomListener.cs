/*
 * Listener that is called with the CameraZoom source when it zooms.
 */
namespace Assets.Views.Controls
{
    public interface ICameraZoomListener
    {
        void OnCameraZoomed(CameraZoom source);
    }
}
