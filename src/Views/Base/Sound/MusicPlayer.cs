using System.Collections;
using System.Collections.Generic;
using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// Plays a playlist one track at a time, stepping forward with wrap-around when a track ends; a
    /// one-item playlist loops its single source instead.
    /// </summary>
    public class MusicPlayer : MonoBehaviour
    {
        public List<SoundAsset> Playlist;
        public bool RandomFirstStartTime;

        /// <summary>
        /// Holds a LifecycleSteps value; OnEnable starts playback in OnEnable, Start or Awake both
        /// start it in Start.
        /// </summary>
        [EnumForInteger("LifecycleSteps")]
        public int PlayOn;

        public int Track { get; private set; }

        /// <summary>
        /// The AudioSource on this object, added on first use, for callers that play a clip of
        /// their own.
        /// </summary>
        public AudioSource AudioSource
        {
            get { return gameObject.GetOrAddComponent<AudioSource>(); }
        }

        private SoundAsset _currentSoundAsset;
        protected IEnumerator CurrentCoroutine;

        protected void Awake()
        {
        }

        protected void OnEnable()
        {
            if (PlayOn == (int) LifecycleSteps.OnEnable)
                Play();
        }

        protected void Start()
        {
            if (PlayOn == (int) LifecycleSteps.Start || PlayOn == (int) LifecycleSteps.Awake)
                Play();
        }

        public void Play()
        {
            Play(false);
        }

        public void Play(bool randomStartTime)
        {
            if (randomStartTime)
                RandomFirstStartTime = true;
            TryPlayTrack(Track);
        }

        public void Stop()
        {
            if (_currentSoundAsset)
                _currentSoundAsset.Stop();
        }

        protected IEnumerator PlayTrackCoroutine(int trackNumber)
        {
            if (_currentSoundAsset)
                _currentSoundAsset.Stop();

            if (Playlist.Count == 0)
                yield break;
            // Indices wrap at both ends: with 3 tracks, 3 becomes 0 and -1 becomes 2. Only a
            // single step past either end is wrapped.
            if (trackNumber >= Playlist.Count)
                trackNumber = 0;
            if (trackNumber < 0)
                trackNumber = Playlist.Count + trackNumber;

            var track = Playlist[trackNumber];
            // A null playlist entry ends the coroutine without advancing, so playback stops there
            // until something calls PlayNext or TryPlayTrack.
            if (!track)
                yield break;

            Track = trackNumber;
            _currentSoundAsset = track;

            // Start playing clip.
            if (RandomFirstStartTime)
            {
                // Integer Range excludes the upper bound, so a 95.7 s clip starts at a whole
                // second from 0 to 94.
                _currentSoundAsset.Instance.Source.time = Random.Range(0, (int) track.Clip.length);
                RandomFirstStartTime = false;
            }
            else
            {
                _currentSoundAsset.Instance.Source.time = 0;
            }
            _currentSoundAsset.Play();

            // Single track should be looped, not call next track event.
            if (Playlist.Count == 1)
            {
                _currentSoundAsset.Instance.Source.loop = true;
            }
            // Wait until current track finished.
            else
            {
                // Waiting one frame first lets the source report a started state before the
                // remaining time is measured.
                yield return null;

                // Waits only the rest of the clip: a 120 s clip started at 30 s waits 90 s, then
                // polls until the source actually stops.
                yield return new WaitForSeconds(track.Clip.length - _currentSoundAsset.Instance.Source.time);
                while (_currentSoundAsset.Instance.Source.isPlaying)
                    yield return new WaitForSeconds(0.05F);

                PlayNext();
            }
        }

        [ContextMenu("Play next track")]
        public void PlayNext()
        {
            TryPlayTrack(Track + 1);
        }

        [ContextMenu("Play previous track")]
        public void PlayPrev()
        {
            TryPlayTrack(Track - 1);
        }

        public void TryPlayTrack(int trackNumber)
        {
            // Unity's overloaded bool is false for a destroyed component, and StartCoroutine on it
            // would fail.
            if (!this) // object was deleted already.
                return;

            // Some track in progress, stop it.
            if (CurrentCoroutine != null)
                StopCoroutine(CurrentCoroutine);
            // Play new track from playlist.
            CurrentCoroutine = PlayTrackCoroutine(trackNumber);
            StartCoroutine(CurrentCoroutine);
        }

        protected void OnDisable()
        {
            if (CurrentCoroutine != null)
            {
                StopCoroutine(CurrentCoroutine);
                CurrentCoroutine = null;
            }
            Stop();
        }
    }
}
