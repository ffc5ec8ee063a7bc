using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Dependencies.Notifications
{
    /// <summary>
    /// Registers the device with the push service and passes on its token and its messages. This
    /// platform has no push service: the device's token is made on this machine when it registers,
    /// and no message ever comes.
    /// </summary>
    public static class PushNotifications
    {
        private static readonly List<Action<string>> RegisteredCallbacks = new List<Action<string>>();
        private static string _token;

        /// <summary>
        /// The callback gets the device token once the device is registered.
        /// </summary>
        public static void AddRegisteredCallback(Action<string> callback)
        {
            RegisteredCallbacks.Add(callback);
        }

        /// <summary>
        /// The callback gets each push message as it arrives.
        /// </summary>
        public static void AddMessageReceiveCallback(Action<string> callback)
        {
        }

        /// <summary>
        /// The registration answers on a later frame, as a device's does; its token stays the
        /// same while the player runs.
        /// </summary>
        public static void RegisterNotificationToken()
        {
            var registration = new GameObject("PushNotifications").AddComponent<Registration>();
            UnityEngine.Object.DontDestroyOnLoad(registration.gameObject);
        }

        private class Registration : MonoBehaviour
        {
            private void Start()
            {
                _token = _token ?? Guid.NewGuid().ToString("N");
                foreach (var callback in RegisteredCallbacks.ToArray())
                    callback(_token);
                Destroy(gameObject);
            }
        }
    }
}
