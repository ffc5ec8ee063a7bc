/*
 * Developer menu popup. On enable it turns every public method tagged UIMethod into a button bound
 * to this context, and fills a server dropdown from the auth settings. Picking a different server
 * asks for confirmation before switching. The tagged methods call debug hooks, open other popups,
 * or raise managed and Java exceptions on purpose to exercise error handling.
 */
using System;
using System.Linq;
using Assets.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel;
using ButtonColor = Assets.ViewModel.Base.Popups.ButtonColor;
using Assets.Model.Common.Logging;
using Assets.Model;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Base.Popups {
	public class DevelopmentPopupContext : PopupContext {
		public readonly DropDownContext ServerDropDown = new DropDownContext();
		public readonly ContextList<DevelopmentButtonContext> Buttons = new ContextList<DevelopmentButtonContext>();

		/// <summary>
		/// Shared by all instances; the Make Java methods below use it to call static Java methods
		/// on a fixed Java class name.
		/// </summary>
		private static readonly AndroidCallsHelper AndroidHelper = new AndroidCallsHelper("com.crittercism.unity.Tests");
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected override void OnEnabled() {
			// GetMethods returns only public methods, so a UIMethod attribute on a private method
			// produces no button; buttons follow whatever order reflection returns.
			var methods = GetType().GetMethods();
			var uiMethods = methods.Where(method => Attribute.IsDefined(method, typeof (UIMethod)));
			Buttons.Set(uiMethods.Select(m => new DevelopmentButtonContext.State { Name = m.Name, Obj = this}));

			var serverNamesList = BuildSettings.AuthSettings.ServerNames;
			// Preselecting the current index lets OnItemSelected tell a real change from picking
			// the same server again.
			ServerDropDown.Set(serverNamesList, BuildSettings.AuthSettings.CurrentIndex);
			// Subscribed on every enable and removed in OnDisabled; without the removal each
			// reopening would add another handler and ask the question more than once.
			ServerDropDown.OnItemSelected += OnItemSelected;
		}

		protected override void OnDisabled() {
			ServerDropDown.OnItemSelected -= OnItemSelected;
		}

		private void OnItemSelected() {
			// Picking the server already in use does nothing.
			if(BuildSettings.AuthSettings.CurrentIndex == ServerDropDown.Index) {
				return;
			}
			
			// The switch happens only on Yes, and the callback reads ServerDropDown.Index when the
			// answer arrives, not when the item was picked.
			AppViewModel.Dialogs.OpenMessageBox("Apply changes and restart game?", DialogResult.Yes | DialogResult.No, true, result => {
				if(result == DialogResult.Yes) {
					AppViewModel.Config.ChangeAuthServer(ServerDropDown.Index);
				}
			});
		}

		[UIMethod]
		public void ReplaceAllianceCity() {
			AppViewModel.MainScene.OpenMap(ViewModel.Controls.MainScene.Map.GlobalMapContext.AllianceCityStates.Replace);
		}

		[UIMethod]
		public void SetPauseForNextCommand() {
			AppModel.Debug.SetPauseForNextCommand();
		}

		[UIMethod]
		public void SetPauseAndErrorForNextCommand() {
			AppModel.Debug.SetPauseAndErrorForNextCommand();
		}

		[UIMethod]
		public void SkipNextPurchaseValidation() {
			AppModel.Debug.SetSkipNextPurchaseValidation();
		}
		
		[UIMethod]
		public void ToggleAllCommandPause() {
			AppModel.Debug.ToggleAllCommandsPause();
		}

		[UIMethod]
		public void ClientLogicCode(string text) {
			int code;
			// Two checks come before arming the error: the text must parse as an int, and that int
			// must be a declared ErrorCode value; "abc" fails the first, a number outside the enum
			// fails the second, and each failure shows a red message box instead.
			if(int.TryParse(text, out code) == false) {
				AppViewModel.Dialogs.OpenMessageBox("Введите цифру!", DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			} else if(Enum.IsDefined(typeof (ErrorCode), code) == false) {
				AppViewModel.Dialogs.OpenMessageBox("Введите правильный код ошибки!", DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			} else {
				AppModel.Debug.SetNextLogicException((ErrorCode) code);
			}
		}

		[UIMethod]
		public void ForceLogin() {
			// Closes this popup before opening the force-login alert.
			Close(false);
			AppViewModel.Alerts.Open(PopupType.ForceLoginPopup);
		}

		[UIMethod]
		public void RateUs() {
			Close(false);
			AppViewModel.Alerts.Open(PopupType.AppRatePopup);
		}
		[UIMethod]
		public void CallAllianceAchievementBonusReceived() {
			// The edit context is disposed at the end of the using block, after the notification
			// has been raised on it.
			using (var editContext = AppModel.EditUserOrUseCurrent()) {
				var lastAllianceAchievement = editContext.Stats.AllianceAchievements.LastOrDefault();
				editContext.Notifications.AllianceAchievementBonusReceived(lastAllianceAchievement == null 
					? AllianceAchievementTypeId.BandOfBrothers // if null, just make up fake BoB achievement to show
					: lastAllianceAchievement.TypeId);
			}
		}

		[UIMethod]
		public void ForceGcCollection() {
			// GC.Collect with no arguments collects all generations, so the second logged gen-0
			// count is expected to be higher than the first.
			Debug.Log("CollectionCount in 0 generation: " + GC.CollectionCount(0));
			GC.Collect();
			Debug.Log("CollectionCount after collect in 0 generation: " + GC.CollectionCount(0));
		} 

		[UIMethod]
		public void MakeUnityException() {
			try {
				// Writing slot 10 of a one-element array throws IndexOutOfRangeException, which is
				// caught and logged instead of propagating.
				int[] array = new int[] { 1 };
				array[10] = 1;
			} catch(Exception e) {
				Log.Error(e);
			}
		}

		[UIMethod]
		public void MakeUnityUnhandledException() {
			// The same out-of-range write without a catch, so the exception escapes to the caller.
			int[] array = new int[] { 1 };
			array[10] = 1;
		}

		[UIMethod]
		public void MakeUnityNullRefException() {
			// Calling an instance method on a null string throws NullReferenceException, which is
			// left unhandled.
			string value = null;
			value.ToUpper();
		}

		[UIMethod]
		public void MakeJavaException() {
			// Each Make Java method invokes a static Java method by name through AndroidHelper.
			AndroidHelper.CallStaticMethod("MakeJavaException");
		}
		
		[UIMethod]
		public void MakeJavaNullRef() {
			AndroidHelper.CallStaticMethod("MakeJavaNullRef");
		}

		[UIMethod]
		public void MakeJavaCrash() {
			AndroidHelper.CallStaticMethod("MakeJavaCrash");
		}
	}
}
