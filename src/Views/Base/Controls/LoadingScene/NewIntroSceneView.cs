/*
 * Plays intro tracks by name: on enable it loads embedded sounds and subscribes to OnSoundSet, and
 * on disable it unsubscribes. Unlike the older intro view, it plays nothing until the context
 * raises the event. Pressing Escape hides the language chooser.
 */
using Assets.ViewModel.Base.Controls.IntroScene;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common;
using Assets.Views.Base.Sound;
using UnityEngine;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Common;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Controls.Wizard;

namespace Assets.Views.Base.Controls.LoadingScene
{
	public class NewIntroSceneView : BaseView<NewIntroSceneContext>
	{
		public MusicPlayer Player;

		protected override void OnEnabled()
		{
			WizardSoundLoader.LoadEmbeddedResources();
			Context.OnSoundSet += SetSoundClip;
		}

		protected override void OnDisabled()
		{
			Context.OnSoundSet -= SetSoundClip;
		}

		protected void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
				Context.ShowLanguageChooser.Set(false);
		}

		private void SetSoundClip(string track)
		{
			if (Player == null) return;

			// Playback stops before the lookup, so a track name with no clip leaves silence.
			Player.AudioSource.Stop();

			var clip = WizardSoundLoader.GetAudioClip(track, true);
			if (clip == null)
				return;

			// The loader returns a wrapper, and the AudioClip it carries is what gets played.
			Player.AudioSource.clip = clip.Clip;
			Player.AudioSource.Play();
		}
	}
}
