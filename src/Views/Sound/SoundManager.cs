/*
 * Keeps one scene-wide sound manager in step with the sound and music settings and with which part
 * of the game is visible. Awake publishes the instance, subscribes SoundStateChanged and
 * MusicStateChanged to settings, sector activity, scene loads and form-chain changes, then applies
 * both once. SoundStateChanged derives a Form, Sector, Map or None state, switches and fades the
 * sector sound container on Sector transitions, and pauses the audio listener when sound is off.
 * While a followed transform is set, Update moves this object's x and y onto it.
 */
using Assets.ViewModel;
using Assets.ViewModel.Common.Contextes;
using UnityEngine;
using Assets.ViewModel.Controls.MainScene;
using Assets.Views.Base.Sound;
using Assets.ViewModel.Base;

namespace Assets.Views.Sound
{
    [RequireComponent(typeof(AudioListener))]
    public class SoundManager : MonoBehaviour
    {
        public AudioSource UIAudioSource;

        public GameObject SectorSoundsContainer;

        public MusicPlayer MusicSource;

        /// <summary>
        /// When true, SoundStateChanged leaves AudioListener.pause untouched.
        /// </summary>
        public bool DisableListenerPause;

        protected MainSceneContext MainScene;
        /// <summary>
        /// The last derived state; SoundStateChanged compares it with the new one to detect
        /// entering or leaving Sector and Map.
        /// </summary>
        protected GameSoundStates State;

        // Parent play
        private Transform _currentTransform;
        /// <summary>
        /// Camera transform of the sector module, or null when no sector module exists.
        /// </summary>
        private static Transform SectorTransform
        {
            get { return Views.Controls.MainScene.Navigation.MainSceneView.Modules.Sector == null ? null : Views.Controls.MainScene.Navigation.MainSceneView.Modules.Sector.SectorCamera.transform; }
        }

        private static Transform MapTransform
        {
            get { return Views.Controls.MainScene.Navigation.MainSceneView.Modules.Map == null ? null : Views.Controls.MainScene.Navigation.MainSceneView.Modules.Map.transform; }
        }
        /// <summary>
        /// While the app model is active this reads the main scene's setting; otherwise it uses the
        /// local setting and treats anything but Disabled as on.
        /// </summary>
        public bool SoundEnalbed
        {
            get
            {
                return Model.AppModel.IsActive
                    ? MainScene != null && MainScene.IsSoundEnabled
                    : Model.AppModel.Settings.SoundEnabledLocal != Model.Gameplay.Users.SettingState.Disabled;
            }
        }

        /// <summary>
        /// Same rule as SoundEnalbed, applied to the music settings.
        /// </summary>
        public bool MusicEnalbed
        {
            get
            {
                return Model.AppModel.IsActive
                    ? MainScene != null && MainScene.IsMusicEnabled
                    : Model.AppModel.Settings.MusicEnabledLocal != Model.Gameplay.Users.SettingState.Disabled;
            }
        }


        public static SoundManager Instance { get; private set; }

        protected void Awake()
        {
            Instance = this;

            MainScene = AppViewModel.MainScene.Context;
            MainScene.IsMusicEnabled.OnChange += MusicStateChanged;
            MainScene.IsSoundEnabled.OnChange += SoundStateChanged;
            MainScene.SectorActive.OnChange += SoundStateChanged;

            AppViewModel.OnSceneLoaded += SoundStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange += SoundStateChanged;
            // Both handlers run once after subscribing, so the initial state matches the current
            // settings.
            SoundStateChanged();

            MusicStateChanged();

            // Music ignores listener pause, so pausing the listener silences other sources while
            // music keeps playing.
            if (MusicSource)
            {
                MusicSource.AudioSource.ignoreListenerPause = true;
            }
        }

        private void MusicStateChanged()
        {
            if (MusicSource)
            {
                MusicSource.gameObject.SetActive(MusicEnalbed);
            }
        }

        /// <summary>
        /// Must mirror the subscriptions made in Awake, or those events would keep referencing this
        /// destroyed component.
        /// </summary>
        protected void OnDestroy()
        {
            Instance = null;
            MainScene.IsMusicEnabled.OnChange -= MusicStateChanged;
            MainScene.IsSoundEnabled.OnChange -= SoundStateChanged;
            MainScene.SectorActive.OnChange -= SoundStateChanged;

            AppViewModel.OnSceneLoaded -= SoundStateChanged;
            AppViewModel.Forms.FormsChainOpened.OnChange -= SoundStateChanged;
        }

        protected void SoundStateChanged()
        {
            // UI sounds are switched on or off with the sound setting on every state change.
            if(UIAudioSource)
            {
                UIAudioSource.gameObject.SetActive(SoundEnalbed);
            }

            var prevState = State;

            // An open form chain takes priority over the scene; e.g. a form over the main scene's
            // sector still yields Form.
            if (AppViewModel.Forms.FormsChainOpened.Value)
            {
                // form opened
                State = GameSoundStates.Form;
            }
            else if (AppViewModel.CurrentScene == SceneId.Main)
            {
                // main scene
                State = MainScene.SectorActive ? GameSoundStates.Sector : GameSoundStates.Map;
            }
            else
            {
                // something else is on
                State = GameSoundStates.None;
            }

            // True only on a change from Sector to any other state.
            var isSectorSoundChanged = prevState == GameSoundStates.Sector && State != GameSoundStates.Sector;
            if (SectorSoundsContainer)
            {
                // With sound enabled, the container stays active outside Map, and also on leaving
                // Sector for Map so its children can fade out; e.g. Sector to Map keeps it active,
                // Map to Map deactivates it.
                SectorSoundsContainer.SetActive(SoundEnalbed && (State != GameSoundStates.Map || isSectorSoundChanged));
                if (isSectorSoundChanged)
                {
                    FadeOutChildren(SectorSoundsContainer);
                }
            }

            // Parent play
            if (prevState != GameSoundStates.Sector && State == GameSoundStates.Sector)
            {
                // On entering Sector the children fade in and this object starts following the
                // sector camera.
                if (SectorSoundsContainer)
                {
                    FadeInChildren(SectorSoundsContainer);
                    _currentTransform = SectorTransform;
                }
            }
            else
            {
                // On entering Map, the position snaps once to the map transform; every call that
                // does not enter Sector then ends with _currentTransform null, so following stops
                // until the next Sector entry.
                if (prevState != GameSoundStates.Map && State == GameSoundStates.Map)
                {
                    _currentTransform = MapTransform;
                    ResetPosition();
                }
                _currentTransform = null;
            }

            if (!DisableListenerPause)
            {
                if (!SoundEnalbed)
                {
                    // When sound is off but music is active, the listener stays unpaused and the
                    // music source is paused and then played again.
                    if (MusicSource && MusicSource.gameObject.activeSelf)
                    {
                        MusicSource.AudioSource.Pause();
                        AudioListener.pause = false;
                        MusicSource.AudioSource.Play();
                    }
                    else
                    {
                        AudioListener.pause = !SoundEnalbed;
                    }
                }
                else
                {
                    AudioListener.pause = !SoundEnalbed;
                }
            }
        }

        /// <summary>
        /// Calls FadeOut on each SoundFadeTo under go, including go itself; GetComponentsInChildren
        /// skips inactive objects by default.
        /// </summary>
        protected void FadeOutChildren(GameObject go)
        {
            var fadeToList = go.GetComponentsInChildren<SoundFadeTo>();
            foreach (var fadeTo in fadeToList)
            {
                fadeTo.FadeOut();
            }
        }

        protected void FadeInChildren(GameObject go)
        {
            var fadeToList = go.GetComponentsInChildren<SoundFadeTo>();
            foreach (var fadeTo in fadeToList)
            {
                fadeTo.FadeIn();
            }
        }

        // Parent play
        protected void Update()
        {
            // Transform.hasChanged is not reset in this class, so once the target has moved this
            // runs every frame.
            if (_currentTransform != null
                && _currentTransform.hasChanged)
            {
                ResetPosition();
            }
        }

        [ContextMenu("Reset position")]
        protected void ResetPosition()
        {
            // Only x and y follow the target; z keeps this object's own value.
            if (!_currentTransform)
            {
                return;
            }
            transform.position = new Vector3(_currentTransform.position.x,
                _currentTransform.position.y,
                transform.position.z);
        }

        /// <summary>
        /// None covers scenes other than Main when no form chain is open.
        /// </summary>
        public enum GameSoundStates
        {
            None, Sector, Map, Form
        }
    }
}
