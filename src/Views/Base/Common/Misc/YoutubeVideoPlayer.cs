// Stand-in for the device's video player: a video opens in the YouTube app or the browser instead of playing in the game.
using System;
using Assets.Dependencies.Utility;
using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Plays a YouTube video by its id (AppView.Video): the device has no player of its own here,
    /// so the video opens in the YouTube app, or else in the browser.
    /// </summary>
    public class YoutubeVideoPlayer
    {
        private const string AppUrl = "youtube://{0}";
        private const string WebUrl = "https://www.youtube.com/watch?v={0}";

        /// <summary>
        /// A video can always be opened: the YouTube app or the browser takes it.
        /// </summary>
        public bool IsAvaliable
        {
            get { return true; }
        }

        /// <summary>
        /// An empty id calls onError; otherwise the video is opened and onOpened called.
        /// </summary>
        public void PlayYoutubeVideo(MonoBehaviour owner, string videoId, Action onOpened, Action onError)
        {
            if (string.IsNullOrEmpty(videoId))
            {
                if (onError != null)
                    onError();
                return;
            }

            MobileUtility.TryOpenNativeApp(string.Format(AppUrl, videoId), string.Format(WebUrl, Uri.EscapeDataString(videoId)));
            if (onOpened != null)
                onOpened();
        }
    }
}
