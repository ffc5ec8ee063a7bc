// Stands in for the engine's player loop: the player program builds levels through LoadScene and runs one frame at a time.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _lastFrame;
        private static bool _pauseSent;
        internal static int pendingLevel = -1;
        internal static AsyncOperation pendingOperation;

        /// <summary>Builds the root objects of a level; set by the player program.</summary>
        public static Action<int> LoadScene;

        public static bool QuitRequested { get; internal set; }

        internal static float RealTime { get { return (float)_clock.Elapsed.TotalSeconds; } }

        /// <summary>Loads the first level (0) as the player does at its start.</summary>
        public static void Start() { Scene.LoadLevel(0, true); }

        /// <summary>One frame: Start, Update, coroutines, animators, LateUpdate, end of frame, destroyed objects, a level load.</summary>
        public static void Frame()
        {
            double now = _clock.Elapsed.TotalSeconds;
            float delta = Time.frameCount == 0 ? 0f : (float)Math.Min(now - _lastFrame, Time.maximumDeltaTime);
            _lastFrame = now;
            Time.Advance(delta);

            if (!_pauseSent)
            {
                _pauseSent = true;
                Broadcast("OnApplicationPause", false);
            }
            foreach (MonoBehaviour mb in Scene.behaviours.ToArray())
                if (mb.startQueued && !mb.started && mb && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    mb.startQueued = false;
                    Messages.Send(mb, "Start", null);
                }
            Call("Update");
            Coroutines.Resume(false);
            Animator.StepAll(Time.deltaTime);
            Call("LateUpdate");
            Coroutines.Resume(true);
            Scene.FlushDestroyed();
            if (pendingLevel >= 0)
            {
                int level = pendingLevel;
                AsyncOperation op = pendingOperation;
                pendingLevel = -1;
                pendingOperation = null;
                Scene.LoadLevel(level, false);
                if (op != null) op.done = true;
            }
            Time.frameCount++;
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as the player does before it exits.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        private static void Call(string message)
        {
            foreach (MonoBehaviour mb in Scene.behaviours.ToArray())
                if (mb.started && mb && mb.isActiveAndEnabled) Messages.Send(mb, message, null);
        }

        private static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour mb in Scene.behaviours.ToArray())
                if (mb && mb.isActiveAndEnabled) Messages.Send(mb, message, value);
        }
    }
}
