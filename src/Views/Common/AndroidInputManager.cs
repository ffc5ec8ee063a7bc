/*
 * Links a native Android keyboard helper to Unity. The Java helper is reached through the current
 * activity's GetKeyboardHelper and is given button labels, callback method names, limits and the
 * receiving game object's name. Open lazily creates a single manager object, stores the caller as
 * the only listener and asks the helper to open the keyboard with the given text, buttons and
 * input type. Results come back through the public callback methods below, which map each callback
 * to a button and hand the text to the listener once through Send.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Localization;
using UnityEngine;
using Type = System.Type;

namespace Assets.Views.Common
{
    public class AndroidInputManager : MonoBehaviour
    {
        /// <summary>
        /// InitDefault passes these to the helper as the line and character limits.
        /// </summary>
        public const int MaxLines = 10;
        public const int MaxLength = 140;

        /// <summary>
        /// When Open creates the object, this name is also the receiver name that InitDefault sends
        /// to the helper.
        /// </summary>
        public const string ManagerInstanceName = "AndroidInputListener";

        private static readonly Assets.Dependencies.Logging.ILog Log = Model.Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #region Listeners methods
        /// <summary>
        /// A single listener shared by all instances; Open replaces it and Send clears it after one
        /// delivery.
        /// </summary>
        private static IAndroidInputListener _listener;

        private static AndroidInputManager _instance;

        private void Awake()
        {
            // Awake runs during AddComponent in Open, so the helper is configured before the
            // keyboard opens.
            InitDefault();
        }

        private void InitDefault()
        {
            // If Localizer.Instance is null or a Java call fails, the exception is caught and only
            // its message is logged; the remaining settings are then skipped.
            try
            {
                var localizator = Localizer.Instance;
                var okStr = localizator.Localize("common-sendButton");
                var cancelStr = "Cancel";
                var copyStr = "Copy";
                // The using blocks dispose the Java references when configuration ends; the same
                // helper goes to each setter, so those setters do not fetch their own.
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var helper = act.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    SetButtonParams(AndroidInputButton.Ok, okStr, "AndroidInputSendOk", helper);
                    SetScreenClickCallback("AndroidInputSendScreenClick", helper);
                    SetCloseKeyboardCallback("AndroidInputSendCloseClick", helper);
                    SetMaxLines(MaxLines, helper);
                    SetMaxLength(MaxLength, helper);
                    // SetReceiver gets no helper here, so it fetches and disposes one of its own.
                    SetReceiver(gameObject.name);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public static void Open(IAndroidInputListener listener, string text, AndroidInputButton buttons, AndroidInputType inputType)
        {
            if (_instance == null)
            {
                // Created once and kept in the static field; later calls reuse it.
                _instance = new GameObject(ManagerInstanceName).AddComponent<AndroidInputManager>();
            }
            // A new call replaces any listener still waiting, so only the latest caller receives
            // the result.
            Subscribe(listener);
            using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var helper = act.Call<AndroidJavaObject>("GetKeyboardHelper"))
            {
                // The enums are sent as their integer values.
                helper.Call("Open", text, (int)buttons, (int)inputType);
            }
        }

        protected static void Subscribe(IAndroidInputListener listener)
        {
            _listener = listener;
        }

        protected static void Unsubscribe()
        {
            _listener = null;
        }

        /// <summary>
        /// Each setter uses the helper it is given or, when none is given, fetches a temporary one
        /// from the current activity and disposes it after the call.
        /// </summary>
        public void SetButtonParams(AndroidInputButton button, string buttonString, string callbackMethodName, AndroidJavaObject helper = null)
        {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
                }
            } else {
                helper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
            }
        }

        public void SetScreenClickCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetScreenClickCallback", callbackMethodName);
                }
            } else {
                helper.Call("SetScreenClickCallback", callbackMethodName);
            }
        }

        public void SetCloseKeyboardCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetScreenClickCallback", callbackMethodName);
                }
            } else {
                helper.Call("SetScreenClickCallback", callbackMethodName);
            }
        }

        public void SetReceiver(string recieverGameObjectNames, AndroidJavaObject helper = null)
        {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetReceiver", recieverGameObjectNames);
                }
            } else {
                helper.Call("SetReceiver", recieverGameObjectNames);
            }
        }

        public void SetMaxLines(int maxLines, AndroidJavaObject helper = null)
        {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetMaxLines", maxLines);
                }
            } else {
                helper.Call("SetMaxLines", maxLines);
            }
        }

        public void SetMaxLength(int maxLenght, AndroidJavaObject helper = null) {
            
            if (helper == null) {
                using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var act = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var fetchedHelper = act.Call<AndroidJavaObject>("GetKeyboardHelper")) {
                    fetchedHelper.Call("SetMaxLength", maxLenght);
                }
            } else {
                helper.Call("SetMaxLength", maxLenght);
            }
        }

        public void Send(AndroidInputButton button, string str)
        {
            // Results that arrive with no listener are dropped.
            if (_listener == null)
            {
                return;
            }
            _listener.OnRecieve(button, str);
            // Unsubscribing after delivery means each Open yields at most one result.
            Unsubscribe();
        }

        #region CALLBACKS RECIEVER

        public void AndroidInputSendOk(string str)
        {
            Send(AndroidInputButton.Ok, str);
        }

        public void AndroidInputSendCancel(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void AndroidInputSendCopy(string str)
        {
            Send(AndroidInputButton.Copy, str);
        }

        /// <summary>
        /// Taps outside the keyboard reach the listener as Cancel, with the string received.
        /// </summary>
        public void AndroidInputSendScreenClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        /// <summary>
        /// Closing the keyboard is also reported as Cancel.
        /// </summary>
        public void AndroidInputSendCloseClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }
        #endregion

        #endregion
    }
}
