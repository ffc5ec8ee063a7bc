using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene;
using UnityEngine;
using UnityEngine.Audio;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel;
using Assets.Model.Common.Logging;
using Assets.Model;
using Assets.Model.Gameplay.Users;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Single persistent manager: routes sources to mixer groups and tweens exposed mixer volumes
    /// from settings, open forms and the current view.
    /// </summary>
    public class SoundMixerManager : MonoBehaviour
    {
        /// <summary>
        /// One TweenMixer per exposed parameter, reused so a new target overrides a running fade
        /// instead of fighting it.
        /// </summary>
        private static readonly Dictionary<string, TweenMixer> Tweeners =
            new Dictionary<string, TweenMixer>();

        /// <summary>
        /// Keyed by group name, so a later source with the same group name replaces an earlier one
        /// that waits for the manager.
        /// </summary>
        private static readonly Dictionary<string, AudioSource> PostponedConnections =
            new Dictionary<string, AudioSource>();

        private static readonly List<SoundAsset> PostponedPlacings =
            new List<SoundAsset>();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public float VolumeMaxValue;
        /// <summary>
        /// Mixer volumes are in dB: -80 is silent, -10 is lowered for open forms, VolumeMaxValue is
        /// full.
        /// </summary>
        public float VolumeMinValue = -80;
        public float VolumeMidValue = -10;
        public float TransitionTime = 1f;

        public AudioMixer SoundMixer;

        public List<PlaceConnection> MusicPlaceGroups;
        public List<PlaceConnection> EnvironmentPlaceGroups;

        public string MusicVolumeParam;
        public string SoundVolumeParam;
        public string EnvVolumeParam;
        public string UiVolumeParam;
        public static SoundMixerManager Instance { get; private set; }

        [Serializable]
        public class PlaceConnection
        {
            public AudioState State;
            public string VolumeParamName;
        }

        public enum AudioState
        {
            Sector,
            Map,
            Battle
        }

        private static AudioState _soundState;
        private static bool _formOpened;
        private static bool _waitingForMainSceneContext;
        private static bool _subscribtionPostponed;
        private static bool _pastSoundEnabledState;
        private static bool _pastMusicEnabledState;
        private static MainSceneContext _savedMainSceneContext;

        protected void Start()
        {
            CheckConnectionsAndPlacings();
        }

        public static void ExecuteGlobalStateChange()
        {
            if (!Instance)
                return;

            TweenParam(Instance.SoundVolumeParam, SoundEnalbed ? Instance.VolumeMaxValue : Instance.VolumeMinValue);
            // The environment group is lowered to the mid value while any form chain is open.
            TweenParam(Instance.EnvVolumeParam, FormOpened ? Instance.VolumeMidValue : Instance.VolumeMaxValue);
            TweenParam(Instance.MusicVolumeParam, MusicEnalbed ? Instance.VolumeMaxValue : Instance.VolumeMinValue);
        }


        public static void ExecutePlaceChanging()
        {
            if (!Instance)
                return;

            if (SoundEnalbed)
            {
                // The first connection for the current state fades up; every other named group
                // fades to silent. Groups sharing the selected name are never silenced.
                var selected = Instance.EnvironmentPlaceGroups.FirstOrDefault(connection => connection.State == _soundState);
                if (selected != null)
                    TweenParam(selected.VolumeParamName, Instance.VolumeMaxValue);

                bool IsNotTheSameAsSelected(PlaceConnection connection)
                {
                    return !string.IsNullOrEmpty(connection.VolumeParamName)
                        && (selected == null || connection.VolumeParamName != selected.VolumeParamName);
                }

                foreach (var place in  Instance.EnvironmentPlaceGroups.Where(IsNotTheSameAsSelected))
                    TweenParam(place.VolumeParamName, Instance.VolumeMinValue);
            }

            // While music or sound is disabled, the place groups keep their last targets; the
            // global parameter already mutes them.
            if (MusicEnalbed)
            {
                var selected = Instance.MusicPlaceGroups.FirstOrDefault(connection => connection.State == _soundState);
                if (selected != null)
                    TweenParam(selected.VolumeParamName, Instance.VolumeMaxValue);
                
                bool IsNotTheSameAsSelected(PlaceConnection connection)
                {
                    return !string.IsNullOrEmpty(connection.VolumeParamName)
                        && (selected == null || connection.VolumeParamName != selected.VolumeParamName);
                }

                foreach (var place in Instance.MusicPlaceGroups.Where(IsNotTheSameAsSelected))
                    TweenParam(place.VolumeParamName, Instance.VolumeMinValue);
            }
        }

        private static void TweenParam(string paramName, float value)
        {
            TweenMixer tweener;
            if (!Tweeners.TryGetValue(paramName, out tweener))
            {
                tweener = Instance.gameObject.AddComponent<TweenMixer>();
                Tweeners.Add(paramName, tweener);
            }
            // Fades from the mixer's current value each time, so a fade broken off partway
            // continues from where it stopped.
            tweener.ExposedParameter = paramName;
            tweener.Mixer = Instance.SoundMixer;
            tweener.FromCurrent = true;
            tweener.To = value;
            tweener.duration = Instance.TransitionTime;
            // Enabling again through ResetOnEnable restarts the fade from the start even when the
            // tweener is already enabled.
            tweener.ResetOnEnable = true;
            tweener.enabled = true;
        }

        private void CheckConnectionsAndPlacings()
        {
            // Entries whose source has been destroyed are skipped. Neither queue is cleared here.
            foreach (var pair in PostponedConnections.Where((pair, i) => !string.IsNullOrEmpty(pair.Key) && pair.Value))
                ConnectSource(pair.Key, pair.Value);
            foreach (var instance in PostponedPlacings)
                PlaceSound(instance);
        }

        public static void ConnectSource(string clip, AudioSource source)
        {
            // An output group already assigned wins over any group-name match.
            if (source.outputAudioMixerGroup)
                return;
            if (!Instance)
            {
                PostponedConnections[clip] = source;
                return;
            }

            // FindMatchingGroups matches by sub-path, so "Music" can find several groups. An exact
            // name match is tried before falling back to the first match.
            var groups = Instance.SoundMixer.FindMatchingGroups(clip);
            if (groups.Length == 0)
            {
                Log.Warn("Warning! There are no group in mixer for clip: " + clip);
                return;
            }
            // If no group has the exact name, the sub-path matches are kept and the first one is
            // used.
            if (groups.Length > 1)
            {
                var exactGroups = groups.Where(group => group.name == clip).ToArray();
                if (exactGroups.Length > 0)
                    groups = exactGroups;
            }
            if (groups.Length > 1)
                Log.Warn("Warning! There are more than 1 group in mixer which could be applied as output group for clip: " + clip);
            source.outputAudioMixerGroup = groups[0];
        }

        public static void PlaceSound(SoundAsset instance)
        {
            if (!Instance)
            {
                PostponedPlacings.Add(instance);
                return;
            }
            // Parenting to the persistent manager keeps shared instances alive across scene loads.
            instance.transform.parent = Instance.transform;
        }

        public static bool SoundEnalbed
        {
            // Before the main scene is initialized, the local setting decides; only Disabled
            // counts as off.
            get { return !AppViewModel.MainScene.IsInitialized ? AppModel.Settings.SoundEnabledLocal != SettingState.Disabled : GetIsSoundEnabled(); }
        }

        public static bool MusicEnalbed
        {
            get { return !AppViewModel.MainScene.IsInitialized ? AppModel.Settings.MusicEnabledLocal != SettingState.Disabled : GetIsMusicEnabled(); }
        }

        public static AudioState SoundState
        {
            get { return _soundState; }
            set
            {
                if (_soundState == value)
                    return;
                _soundState = value;
                ExecutePlaceChanging();
            }
        }

        public static bool FormOpened
        {
            get { return _formOpened; }
            set
            {
                if (_formOpened == value)
                    return;
                _formOpened = value;
                ExecuteGlobalStateChange();
            }
        }

        protected void Awake()
        {
            // Later copies destroy themselves, so the static handlers below are added only once.
            if (Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(this);

            // OnEnable runs again after every scene load so it can subscribe and reapply all
            // volumes.
            AppViewModel.OnSceneLoaded += OnEnable;
            AppViewModel.Forms.FormsChainOpened.OnChange += AudioStateChanged;
        }

        protected void OnEnable()
        {
            if (!Instance)
                return;

            // Reset so each activation asks for the context once again instead of assuming a
            // request is still pending.
            _waitingForMainSceneContext = false;
            var cx = TryGetContext();
            if (cx != null)
                Subscribe(cx);

            AudioStateChanged();
            ExecutePlaceChanging();
            ExecuteGlobalStateChange();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        private static MainSceneContext TryGetContext()
        {
            // Prevents registering OnMainSceneContextLoaded again while a request is pending; the
            // enabled getters also call this.
            if (_waitingForMainSceneContext)
                return null;

            var context = AppViewModel.MainScene.TryGetContext(OnMainSceneContextLoaded);
            if (context == null)
            {
                _waitingForMainSceneContext = true;
                return null;
            }

            return context;
        }

        /// <summary>
        /// The past states are saved before AudioStateChanged, so CheckStateChangings sees no
        /// difference and does not reapply volumes here.
        /// </summary>
        private static void OnMainSceneContextLoaded()
        {
            Subscribe(AppViewModel.MainScene.Context);
            _waitingForMainSceneContext = false;

            SavePastSoundState();
            AudioStateChanged();
        }

        private static void Subscribe(MainSceneContext cx)
        {
            _savedMainSceneContext = cx;

            _savedMainSceneContext.IsMusicEnabled.OnChange += AudioStateChanged;
            _savedMainSceneContext.IsSoundEnabled.OnChange += AudioStateChanged;
            _savedMainSceneContext.SectorActive.OnChange += AudioStateChanged;
            AppViewModel.Forms.OnFormStateChanged += OnFormsStateChange;
        }

        private static void OnFormsStateChange(IFormState formState)
        {
            if (formState.Type == FormType.DragonInfoForm)
                AudioStateChanged();
        }

        protected void Unsubscribe()
        {
            if (_savedMainSceneContext == null)
                return;

            _savedMainSceneContext.IsMusicEnabled.OnChange -= AudioStateChanged;
            _savedMainSceneContext.IsSoundEnabled.OnChange -= AudioStateChanged;
            _savedMainSceneContext.SectorActive.OnChange -= AudioStateChanged;
            AppViewModel.Forms.OnFormStateChanged -= OnFormsStateChange;
            _savedMainSceneContext = null;
        }

        private static void AudioStateChanged()
        {
            // Setting this first applies the global fades before the place state is worked out.
            FormOpened = AppViewModel.Forms.FormsChainOpened.Value;

            // Dragon forms count as battle audio even on the main scene.
            if (CheckIfDragon())
                SoundState = AudioState.Battle;
            else if (AppViewModel.CurrentScene == SceneId.Main || AppViewModel.CurrentScene == SceneId.MainSync)
            {
                var context = AppViewModel.MainScene.TryGetContext(null);
                if (context != null)
                    SoundState = (bool) context.SectorActive ? AudioState.Sector : AudioState.Map;
            } 
            else if (AppViewModel.CurrentScene == SceneId.BattleGround)
                SoundState = AudioState.Battle;
            CheckStateChangings();
        }

        private static bool CheckIfDragon()
        {
            return AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentChain.Any(
                state => 
                    state.Type == FormType.DragonInfoForm
                    || state.Type == FormType.DragonAbilitiesSelectForm
                    || state.Type == FormType.DragonAbilityInfoForm);
        }

        private static void CheckStateChangings()
        {
            // Volumes are reapplied only when a sound or music setting changed; state and form
            // changes have already applied their own setters.
            if ((MusicEnalbed == _pastMusicEnabledState) && (SoundEnalbed == _pastSoundEnabledState))
                return;

            SavePastSoundState();
            ExecuteGlobalStateChange();
            ExecutePlaceChanging();
        }

        private static void SavePastSoundState()
        {
            _pastSoundEnabledState = SoundEnalbed;
            _pastMusicEnabledState = MusicEnalbed;
        }

        private static bool GetIsSoundEnabled()
        {
            var context = TryGetContext();
            // A missing context counts as disabled.
            return context != null && context.IsSoundEnabled.Value;
        }

        private static bool GetIsMusicEnabled()
        {
            var context = TryGetContext();
            return context != null && context.IsMusicEnabled.Value;
        }

    }
}
