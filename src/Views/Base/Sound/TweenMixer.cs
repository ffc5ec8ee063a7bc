using System.Reflection;
using Assets.Dependencies.Logging;
using UnityEngine;
using UnityEngine.Audio;
using Assets.Model.Common.Logging;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Can fade a parameter of the assigned AudioMixer from its 'current' value to a certain value over the course of 'duration' seconds. 
    /// </summary>
    public class TweenMixer : UITweener
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AudioMixer Mixer;
        public string ExposedParameter;

        public float From;
        public bool FromCurrent = false;
        public float To = -80f;

        /// <summary>
        /// Linear from From to To in dB: factor 0.5 from -80 to 0 gives -40.
        /// </summary>
        protected override void OnUpdate(float factor, bool isFinished)
        {
            if (!Mixer || string.IsNullOrEmpty(ExposedParameter))
                return;
            Mixer.SetFloat(ExposedParameter, factor*(To - From) + From);
        }

        public override void Play(bool forward)
        {
            if (!Mixer)
            {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }
            if (string.IsNullOrEmpty(ExposedParameter))
                return;
            if (FromCurrent)
                Mixer.GetFloat(ExposedParameter, out From);
            base.Play(forward);
        }

        protected override void OnEnable()
        {
            if (!Mixer)
            {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }
            if (string.IsNullOrEmpty(ExposedParameter))
                return;
            // Re-reading on enable makes a tween reused by SoundMixerManager start from the live
            // mixer value.
            if (FromCurrent)
                Mixer.GetFloat(ExposedParameter, out From);
            base.OnEnable();
        }

        /// <summary>
        /// Starts the tween on the specified game object.
        /// </summary>
        static public TweenMixer Begin(GameObject go, AudioMixer mixer, string paramName, float duration, float value)
        {
            var comp = Begin<TweenMixer>(go, duration, null);
            comp.Mixer = mixer;
            comp.ExposedParameter = paramName;
            float from;
            mixer.GetFloat(paramName, out from);
            comp.From = from;
            comp.To = value;

            // A zero or negative duration applies the end value at once and leaves the tweener
            // disabled.
            if (duration <= 0)
            {
                comp.Sample(1f, true);
                comp.enabled = false;
            }
            return comp;
        }
    }
}
