/*
 * Plays wizard audio on the intro screen. On enable it loads the embedded sounds, subscribes to
 * the context's sound event and starts the FirstIntro clip. Each sound event stops the current
 * clip and plays the clip WizardSoundLoader returns for that step, leaving silence when there is
 * none.
 */
using Assets.Views.Common;
using Assets.ViewModel.Controls.IntroScene;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Controls.Wizard;
using Assets.Views.Sound;
using UnityEngine;
using Assets.Views.Base.Sound;

namespace Assets.Views.Controls.IntroLoader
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

        private void SetSoundClip(WizardStep step)
        {
            if (Player == null)
                return;

            Player.AudioSource.Stop();
            var address = WizardSoundLoader.GetAudioClip(step);

            if (address == null)
                return;

            Player.AudioSource.clip = address;
            Player.AudioSource.Play();
        }
    }

}
