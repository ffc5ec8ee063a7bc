/*
 * Sets the attached audio volume from the camera zoom on a linear scale: full volume at MinZoom,
 * MinVolume at MaxZoom.
 */
namespace Assets.ViewModel.Common
{
	using Assets.Views.Controls;

	public class ZoomVolumeChanger : UnityEngine.MonoBehaviour
	{
		public float MinVolume = 0.2f;
		
		protected UnityEngine.AudioSource Source;
		
		public void Awake()
		{
			this.Source = this.GetComponent<UnityEngine.AudioSource>();
		}
		
		public void OnCameraZoomed(CameraZoom zoom)
		{
			if (this.Source != null)
			{
				// Example: with MinVolume 0.2 and a zoom halfway between the limits, the volume is
				// 0.5 * 0.8 + 0.2 = 0.6.
				this.Source.volume = (1.0f - (zoom.Zoom - zoom.MinZoom) / (zoom.MaxZoom - zoom.MinZoom)) * (1.0f - this.MinVolume) + this.MinVolume;
			}
		}
	}
}
