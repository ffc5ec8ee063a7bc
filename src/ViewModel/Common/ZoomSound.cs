/*
 * Plays the attached sound when the camera zoom has moved more than 0.01 since the last play, and
 * only if the sound is not already playing.
 */
namespace Assets.ViewModel.Common
{
	using Assets.Views.Controls;

	public class ZoomSound : UnityEngine.MonoBehaviour
	{
		protected UnityEngine.AudioSource Sound;

		protected float LastZoom;

		public void Awake()
		{
			this.Sound = this.gameObject.GetComponent<UnityEngine.AudioSource>();
		}

		public void OnCameraZoomed(CameraZoom zoom)
		{
			if (this.Sound != null && !this.Sound.isPlaying)
			{
				if (System.Math.Abs(zoom.Zoom - this.LastZoom) > 0.01)
				{
					// LastZoom is updated only when the sound plays, so small changes add up until
					// they pass the threshold.
					this.LastZoom = zoom.Zoom;

					this.Sound.Play();
				}
			}
		}
	}
}
