using System;
using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    ///     'SoundAsset' is a singleton material class.
    ///     Prototype must be an independent prefab and shouldn't be used as a single dependent object in scene.
    ///     Requires by scripts that using it.
    /// </summary>
    /// <remarks>
    ///     Unlike images, sounds are dynamic data which have its dynamic connections, but it's useful to transfer all those
    ///     connections to Instances
    ///     because of we have connections in a single place but the logic that uses it could have unlimited number of instances.
    ///
    ///     In other words we have one SOUND ASSET instance in common AND UNLIMITED number of SOUND DYNAMICS instances,
    ///     therefore logically SOUND DYNAMICS must have references on SOUND ASSET, not vice versa.
    ///     SOUND DYNAMICS instance could be created via PLAY method excessive number of times in one frame and of course
    ///     SOUND DYNAMICS instance can't (and in this complicated case even shouldn't) initialize ITSELF from itself,
    ///     so STATIC call is executed against SOUND ASSET prototype that fits MATERIAL asset rules in this case.
    ///
    ///     The only difference is that SOUND DYNAMICS uses UNITY METHODS of instantiating 'Instantiate' to create real object
    ///     whereas REFERENCING code uses static PLAY method without any prefab for creating.
    /// </remarks>
    public class SoundAsset : MonoBehaviour
    {
        /// <summary>
        /// One shared playing instance per asset; every caller plays through Instance, which is
        /// cloned from this object on first use.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Reset")]
        public AudioClip Clip;

        public AudioSource Source;

        [ObservableProperty(EditedCallbackName = "Reset")]
        public string AudioGroupName;

        [NonSerialized]
        private bool _checked;

        [NonSerialized]
        private SoundAsset _instance;

        protected void Awake()
        {
            // On a scene object or a clone, the component is its own instance; on a prefab, Awake
            // does not run, so the first Instance access clones it.
            _instance = this;
        }

        /// <summary>
        /// Creates instance of this static prefab and plays it.
        /// </summary>
        public void Play()
        {
            if (!Instance)
                return;

            // A clip already set on the source is kept; Clip only fills an empty source.
            if (!Instance.Source.clip)
                Instance.Source.clip = Clip;
            Instance.Source.Play();
        }

        /// <summary>
        /// Creates instance of this static prefab and plays it.
        /// </summary>
        public void PlayOneShot()
        {
            if (!Instance)
                return;

            // PlayOneShot overlaps sounds on the shared source without replacing its assigned
            // clip.
            Instance.Source.PlayOneShot(Clip);
        }

        /// <summary>
        /// Stops playback (in fact stops common Instance playback, that could be useable only in singleton cases).
        /// </summary>
        public void Stop()
        {
            // Uses the field, not Instance, so stopping never creates a clone.
            if (!_instance)
                return;

            _instance.Source.Stop();
        }

        public void CheckAndConnect()
        {
            // Connects once, and only when no mixer group was set in the inspector.
            if (!_checked && _instance && _instance.Source && !_instance.Source.outputAudioMixerGroup)
                Connect();
        }

        public void Connect()
        {
            SoundMixerManager.ConnectSource(AudioGroupName, _instance.Source);
            // Set even when ConnectSource was only postponed, so a later CheckAndConnect will not
            // queue the source again.
            _checked = true;
        }

        public void Place()
        {
            SoundMixerManager.PlaceSound(Instance);
        }

        public SoundAsset Instance
        {
            get
            {
                if (!_instance)
                {
                    // Create new instance from prefab.
                    var instance = Instantiate(gameObject);
                    // The clone runs Awake during Instantiate, setting its own _instance to
                    // itself; this field then points the prefab at the clone.
                    if (instance)
                    {
                        _instance = instance.GetComponent<SoundAsset>();
                        Place();
                    }
                }
                // Runs on every access, so sources that exist already are still routed once a
                // mixer group is needed.
                CheckAndConnect();
                return _instance;
            }
        }
    }
}
