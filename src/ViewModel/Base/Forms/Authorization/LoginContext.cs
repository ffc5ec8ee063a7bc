/*
 * Drives a form that either signs in with an email account or links the current game to one,
 * depending on State.ShowState. Refresh sets the texts for the chosen operation and clears both
 * input fields. OnActionClick validates the input, shows the first error in a message box, and
 * otherwise calls PerformAuthAction. PerformAuthAction lets only one command run at a time, using
 * a flag that each command's finish callback clears. Linking sends the credentials directly, while
 * signing in first logs off and then requests a restart with the email and an MD5 hash of the
 * password.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;

namespace Assets.ViewModel.Base.Forms.Authorization
{
	public class LoginContext : FormContext<LoginContext.State>
	{
		#region Properties

		/// <summary>
		/// Becomes true only after a successful link and is never reset by this class.
		/// </summary>
		public bool IsLinked { get; private set; }

		#endregion

		#region State

		public class State
		{
			public enum Operation
			{
				LoginWithAccount,
				LinkAccount
			}

			public Operation ShowState;
		}

		#endregion

		#region Other components

		public readonly StringProperty FirstDescription = new StringProperty();
		public readonly StringProperty SecondDescription = new StringProperty();
		public readonly StringProperty EMail = new StringProperty();
		public readonly StringProperty Password = new StringProperty();
		public readonly StringProperty ActionText = new StringProperty();
		/// <summary>
		/// Set before a link or sign-in command starts and cleared when that command finishes, so
		/// repeated clicks are ignored meanwhile.
		/// </summary>
		private volatile bool _commandStarted;

		#endregion

		protected override void Refresh(UserReadContext user)
		{
			if (CurrentState.ShowState == State.Operation.LoginWithAccount)
			{
				FirstDescription.SetLocalizedValue("forms-login-loginTopDescription");
				SecondDescription.SetLocalizedValue("forms-login-loginBottomDescription");
				TitleText.SetLocalizedValue("forms-signIn-header");
				ActionText.SetLocalizedValue("forms-signIn-signIn");
			}
			else
			{
				FirstDescription.SetLocalizedValue("forms-login-linkTopDescription");
				SecondDescription.SetLocalizedValue("forms-login-linkBottomDescription");
				TitleText.SetLocalizedValue("forms-signIn-linkHeader");
				ActionText.SetLocalizedValue("forms-signIn-link");
			}

			EMail.Set(string.Empty);
			Password.Set(string.Empty);
		}

		public void OnActionClick()
		{
			string errorMsg = null;

			// The checks run in order and the first failure wins, so an empty email is reported
			// even if the password is also empty.
			if (string.IsNullOrEmpty(EMail.Value))
			{
				errorMsg = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
			}
			else if (AuthenticateCmd.EmailRegex.IsMatch(EMail.Value) == false)
			{
				errorMsg = Localizer.Instance.Localize("forms-registration-errorNotValidEmail");
			}
			else if (string.IsNullOrEmpty(Password.Value))
			{
				errorMsg = Localizer.Instance.Localize("forms-registration-errorEmptyPass");
			}

			if (string.IsNullOrEmpty(errorMsg) == false)
			{
				AppViewModel.Dialogs.OpenMessageBox(errorMsg, DialogResult.Ok, true);
				return;
			}

			PerformAuthAction(CurrentState.ShowState);
		}

		public void OnRestorePassword()
		{
			var cmd = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.ForgotPassword);
			// Opens the forgot-password link returned by the server in the platform's browser.
			cmd.IfOk(c =>
			{
				var commnand = (GetActionLinkCmd)c;
				Application.OpenURL(commnand.Link);
			}).Execute();
		}

		private void PerformAuthAction(State.Operation operation)
		{
			if (_commandStarted)
			{
				return;
			}

			_commandStarted = true;

			// Advertising is logged out before either operation starts, even if the command that
			// follows fails.
			AppModel.Advertising.Logout();

			if (operation == State.Operation.LinkAccount)
			{
				StartLinkCommand();
			}
			else
			{
				StartAuthComamnd();
			}
		}

		private void StartLinkCommand()
		{
			var cmd = new ConnectToGlobalIdCmd(EMail.Value, Password.Value, false);
			cmd.IfOk(c =>
			{
				IsLinked = true;
				var content = Localizer.Instance.Localize("forms-settings-signIn-linkSuccess");
				AppViewModel.Dialogs.OpenMessageBox(content, DialogResult.Ok, true);
				// After the success message, the form returns to the previous form.
				AppViewModel.Forms.OpenPrevious();
			}).IfFinished(c => _commandStarted = false).Execute();
		}

		private void StartAuthComamnd()
		{
			var cmd = new LogoffCmd();
			cmd.IfOk(c =>
			{
				// Only the MD5 hash of the password is passed on, and the restart is requested
				// only after logoff succeeded.
				var passwordMd5 = SignatureUtils.GetMd5Hash(Password.Value);
				AppViewModel.Login.RequestRestart(LoginParams.Global(EMail.Value, passwordMd5));
			}).IfFinished(c => _commandStarted = false).Execute();
		}
	}
}
