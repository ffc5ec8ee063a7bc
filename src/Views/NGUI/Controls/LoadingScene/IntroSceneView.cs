/*
 * Plays intro voice tracks for the intro scene: on enable it subscribes to the context's sound
 * requests and starts the first intro track, and on disable it unsubscribes. Escape hides the
 * language chooser.
 */
namespace Assets.Views.NGUI.Controls.LoadingScene
{
	#region Usings

	using Assets.ViewModel.Base.Controls.IntroScene;
	using Assets.Views.Base.Common;
	using Assets.Views.Controls.Wizard;
	using Assets.Views.Base.Sound;

	using UnityEngine;
	using Assets.Views.Common;

	#endregion

	public class IntroSceneView : BaseView<IntroSceneContext>
	{
		#region Constants and Fields

		public PlaySound PlaySound;

		#endregion

		#region Properties

		#endregion

		#region Public Methods

		protected override void OnEnabled()
		{
			this.Context.OnSoundSet += this.SetSoundClip;
			this.SetSoundClip("sfm_2_firstIntroText_asset");
		}

		protected override void OnDisabled()
		{
			this.Context.OnSoundSet -= this.SetSoundClip;
		}

		protected void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				this.Context.ShowLanguageChooser.Set(false);
			}
		}

		private void SetSoundClip(string track)
		{
			if (this.PlaySound == null)
			{
				return;
			}

			// Stopping first means a missing clip leaves silence rather than the previous track.
			this.PlaySound.Stop();

			var audioClip = WizardSoundLoader.GetAudioClip(track, true);
			if (audioClip == null)
			{
				return;
			}

			this.PlaySound.SoundAsset = audioClip;
			this.PlaySound.Play();
		}
		#endregion
	}
}
