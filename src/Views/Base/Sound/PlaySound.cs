using UnityEngine;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Plays a sound from code: the SoundAsset when one is set, else audioClip on this object's
    /// audio source. Stop stops the SoundAsset.
    /// </summary>
    public class PlaySound : MonoBehaviour
    {
        public SoundAsset SoundAsset;
        public AudioClip audioClip;

        public void Play()
        {
            if (SoundAsset != null)
            {
                SoundAsset.Play();
                return;
            }
            if (audioClip == null)
                return;
            var source = GetComponent<AudioSource>();
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();
            source.PlayOneShot(audioClip);
        }

        public void Stop()
        {
            if (SoundAsset != null)
                SoundAsset.Stop();
        }
    }
}
