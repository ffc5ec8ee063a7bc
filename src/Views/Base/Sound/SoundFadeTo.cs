using UnityEngine;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Automatically fades in/out audio source volume between it's start and end volume values.
    /// </summary>
    [RequireComponent(typeof (AudioSource))]
    public class SoundFadeTo : MonoBehaviour
    {
        public float Duration = 1f;
        [Range(0, 1)] public float Faded;
        /// <summary>
        /// Taken from the source volume in Awake, so any value set in the inspector is replaced.
        /// </summary>
        [HideInInspector] [Range(0, 1)] public float Normal;

        protected TweenVolume Tween;
        protected AudioSource Source;

        protected void Awake()
        {
            Source = GetComponent<AudioSource>();
            Normal = Source.volume;
            Tween = gameObject.GetComponent<TweenVolume>();

            // Called before from/to are set, so Tween is never null there.
            CheckComponent();

            Tween.from = Normal;
            Tween.to = Faded;
        }

        private void CheckComponent()
        {
            if (!Tween)
                Tween = gameObject.AddComponent<TweenVolume>();
            // Kept disabled so the volume does not tween on its own when the component starts;
            // only FadeIn/FadeOut run it.
            if (Tween)
                Tween.enabled = false;
        }

        public void FadeOut()
        {
            if (Source == null)
                return;
            CheckComponent();
            // Forward moves from Normal to Faded, reverse moves back to Normal.
            Tween.PlayForward();
        }

        public void FadeIn()
        {
            if (Source == null)
                return;
            CheckComponent();
            Tween.PlayReverse();
        }
    }
}
