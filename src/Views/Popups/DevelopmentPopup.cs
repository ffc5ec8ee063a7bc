/*
 * Debug popup whose context builds one button for each public method marked with UIMethod and
 * offers a dropdown to switch the auth server. OnEnabled finds the marked methods by reflection
 * and subscribes to dropdown selection, and OnDisabled unsubscribes. The marked methods pause or
 * fail commands through AppModel.Debug, open the force-login popup, or raise managed or Java-side
 * exceptions.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Build;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Logging;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel;
using Assets.Model;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Popups
{
    /// <summary>
    /// Marker with no members; OnEnabled only checks whether a method carries it.
    /// </summary>
    public class UIMethod : Attribute { }

    public class DevelopmentPopup : Base.Common.Popup<DevelopmentPopupContext>
    {
        public override PopupType Type { get { return PopupType.DevelopmentPopup; } }
    }

    public class DevelopmentPopupContext : PopupContext
    {
        /// <summary>
        /// Logger keyed on the declaring type, found by reflection in the static initializer, which
        /// is DevelopmentPopupContext.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Names the Java class whose static methods the MakeJava buttons call. It shares its name
		/// with Unity's AndroidJavaClass type: in the new-expression the type is used, and the
		/// argument is this string.
		/// </summary>
		private const string AndroidJavaClass = "com.crittercism.unity.Tests";

        public readonly DropDownContext ServerDropDown = new DropDownContext();

        public readonly Collection<DevelopmentButtonContext> Buttons = new Collection<DevelopmentButtonContext>();

		/// <summary>
		/// Creates a Java class wrapper for each call and disposes it through using once the static
		/// call returns.
		/// </summary>
		private static void CallMethod(string method, params object[] args)
		{
			using (var clazz = new AndroidJavaClass(AndroidJavaClass))
			{
				clazz.CallStatic(method, args);
			}
		}

        protected override void OnEnabled()
        {
            // GetMethods without flags returns public methods only. Private methods and the
            // unmarked ClosePopup get no button, and each button stores the method name with this
            // context as its target.
            var methods = GetType().GetMethods().Where(method => Attribute.IsDefined(method, typeof(UIMethod)));
            foreach (var method in methods)
            {
                Buttons.Add(new DevelopmentButtonContext.State { Name = method.Name, Obj = this });
            }

            var names = BuildSettings.AuthSettings.ServerNames;
            ServerDropDown.Set(names, BuildSettings.AuthSettings.CurrentIndex);
            // The handler is attached after Set, so only later selection changes reach
            // OnItemSelected.
            ServerDropDown.OnItemSelected += OnItemSelected;
        }

        protected override void OnDisabled()
        {
            // Detaches the handler added in OnEnabled so repeated enable cycles do not stack
            // subscriptions.
            ServerDropDown.OnItemSelected -= OnItemSelected;
        }

        private void OnItemSelected()
        {
            // Selecting the server already in use does nothing. Any other choice asks Yes/No
            // first, and only Yes calls ChangeAuthServer with the selected index.
            if (BuildSettings.AuthSettings.CurrentIndex == ServerDropDown.Index) return;

            AppViewModel.Dialogs.OpenMessageBox("Apply changes and restart game?", DialogResult.Yes | DialogResult.No, true, result =>
            {
                if (result == DialogResult.Yes)
                {
                    AppViewModel.Config.ChangeAuthServer(ServerDropDown.Index);
                }
            });
        }

        [UIMethod]
        public void SetPauseForNextCommand()
        {
            AppModel.Debug.SetPauseForNextCommand();
        }

        [UIMethod]
        public void SetPauseAndErrorForNextCommand()
        {
            AppModel.Debug.SetPauseAndErrorForNextCommand();
        }

        [UIMethod]
        public void ToggleAllCommandPause()
        {
            AppModel.Debug.ToggleAllCommandsPause();
        }

        [UIMethod]
        public void ClientLogicCode(string text)
        {
            int code;
            // The text must parse as an int and name a defined ErrorCode value. For example, "abc"
            // fails the first check and an integer outside the enum fails the second; each failure
            // shows a message box and returns without arming an exception.
            if (!int.TryParse(text, out code))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите цифру!", DialogResult.Ok, true);
                return;
            }
            if (!Enum.IsDefined(typeof(ErrorCode), code))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите правильный код ошибки!", DialogResult.Ok, true);
                return;
            }

            AppModel.Debug.SetNextLogicException((ErrorCode)code);
        }

		[UIMethod]
		public void ForceLogin()
		{
			// Closes this popup first, then opens ForceLoginPopup through Alerts.
			Close(true);
			AppViewModel.Alerts.Open(PopupType.ForceLoginPopup);
		}

        [UIMethod]
        public void MakeUnityException()
        {
            try
            {
                var array = new int[] {1};
                // Writing index 10 of a one-element array throws IndexOutOfRangeException, which
                // is caught and logged below.
                array[10] = 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [UIMethod]
        public void MakeUnityUnhandledException()
        {
            var array = new int[] {1};
            // The same out-of-range write without a catch, so the exception leaves the method.
            array[10] = 1;
        }

        [UIMethod]
        public void MakeUnityNullRefException()
        {
            string value = null;
            // Calling an instance method on a null string throws NullReferenceException.
            value.ToUpper();
        }

        [UIMethod]
        public void MakeJavaException()
        {
            // Each Java test calls the static method of the same name on the Java class through
            // CallMethod.
            CallMethod("MakeJavaException");
        }

		[UIMethod]
		public void MakeJavaNullRef()
		{
			CallMethod("MakeJavaNullRef");
		}

		[UIMethod]
		public void MakeJavaCrash()
		{
			CallMethod("MakeJavaCrash");
		}

		/// <summary>
		/// Has no UIMethod attribute, so it gets no generated button; it passes false to Close,
		/// where ForceLogin passes true.
		/// </summary>
		public void ClosePopup()
		{
			Close(false);
		}
    }
}
