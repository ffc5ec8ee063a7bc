/*
 * Fetches the logged-in user's profile from the Graph API /me endpoint with an explicit field list
 * and stores it in the app's Facebook model. Without a session the command just reports an error.
 * The Graph callback gives the result to FacebookManager.ProcessApiResponce to parse into
 * FacebookAccountInfo. A parsed profile goes to UpdateAccount and is followed by OK. Exceptions
 * thrown while sending the request are logged, and their text is stored in Dto.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Principal;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;
using Assets.Model.Common.SocialInteraction.Facebook;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class LoadFacebookAccountInfoCmd : WrapperCmd<string>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public LoadFacebookAccountInfoCmd() : base("UpdateFacebookAccountCmd")
		{}

		public override void Execute()
		{
			Notifier.OnStarting();

			if (!FB.IsLoggedIn)
			{
				Notifier.OnError();
				Notifier.OnFinished();
				return;
			}

			Log.Info("Call LoadUserInfo");
			try
			{
				var query = "/me";
				var requestMethod = HttpMethod.GET;
				FacebookDelegate<IGraphResult> callback = delegate (IGraphResult result)
				{
					// The success flag and message are not read here; only whether a profile was
					// parsed decides the outcome.
					FacebookManager.ProcessApiResponce<FacebookAccountInfo>(result, "LoadAccountInfo", (success, info, messge) =>
					{
						// When no profile is parsed, this callback reports an error and finishes
						// the command before returning.
						if (info == null)
						{
							Notifier.OnError();
							Notifier.OnFinished();
							return;
						}
						AppModel.Social.Facebook.UpdateAccount(info);

						Notifier.OnOk();
						Notifier.OnFinished();
					});
				};
				// The Graph API returns only a few default fields unless fields are listed.
				// picture.type(large) asks for the large profile picture.
				var parameters = new Dictionary<string, string>
				{
					{
						"fields", "id,name,email,first_name,last_name,locale,link,timezone,gender,apprequests,permissions,picture.type(large)"
					}
				};
				// The callback runs later, so the surrounding catch covers only exceptions thrown
				// while the request is being sent.
				FB.API(query, requestMethod, callback, parameters);
			}
			catch (Exception e)
			{
				Log.Error("Failed to load FB account info", e);
				Dto = e.ToString();
				Notifier.OnError();
				Notifier.OnFinished();
			}
		}
	}
}
