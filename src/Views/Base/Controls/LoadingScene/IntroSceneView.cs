/*
 * Plays the intro clip for each wizard step that the context announces. On enable it loads the
 * embedded sounds, subscribes to OnSoundSet and immediately plays the FirstIntro clip; on disable
 * it unsubscribes. Pressing Escape hides the language chooser.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.IntroScene;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common;
using Assets.Views.Base.Sound;
using UnityEngine;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls.LoadingScene
{
	public class IntroSceneView : BaseView<IntroSceneContext>
	{
		public MusicPlayer Player;

		protected override void OnEnabled()
		{
			WizardSoundLoader.LoadEmbeddedResources();
			Context.OnSoundSet += SetSoundClip;
			SetSoundClip(WizardStep.FirstIntro);
		}

		protected override void OnDisabled()
		{
			Context.OnSoundSet -= SetSoundClip;
		}

		protected void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape))
				Context.ShowLanguageChooser.Set(false);
		}

        private void SetSoundClip(WizardStep step)
		{
			if(Player == null) return;
		    
            // Playback stops before the lookup, so a step with no clip leaves silence rather than
            // the previous track.
            Player.AudioSource.Stop();

            var clip = WizardSoundLoader.GetAudioClip(step);
            if (clip == null)
				return;

			Player.AudioSource.clip = clip;
			Player.AudioSource.Play();
		}
	}
}
