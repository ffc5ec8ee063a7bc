/*
 * Reads the ids_for_business field from the Graph API /me endpoint and sends the raw JSON reply,
 * unparsed, to the game server through SetFacebookBusinessIdsCmd. A Graph error is logged, stored
 * in Dto and reported as an error. The app must still be active when the reply arrives. The server
 * command's Ok, Error and Finished events pass to this command, so it completes only when the
 * upload does.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Network.GameServer;
using Facebook.Unity;
using LogManager = Assets.Model.Common.Logging.LogManager;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    public class RequestFacebookBusinessIdsCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public RequestFacebookBusinessIdsCmd() : base("RequestFacebookBusinessIdsCmd")
        {}

        public override void Execute()
        {
            Notifier.OnStarting();

            var query = "/me";
            var requestMethod = HttpMethod.GET;
            FacebookDelegate<IGraphResult> callback = delegate (IGraphResult result)
            {
                // Any non-empty error text counts as failure, even when RawResult has content.
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Log.Error("Failed to RequestBusinessIds: " + result.Error);
                    Dto = result.Error;
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }

                // The app state is checked only when the reply arrives, so nothing is sent if the
                // app went inactive during the request.
                if (!AppModel.IsActive)
                {
                    Notifier.OnError();
                    Notifier.OnFinished();
                    return;
                }

                // RawResult is the whole response body string, passed on as it is.
                var updateState = new SetFacebookBusinessIdsCmd(result.RawResult);
                updateState
                .IfStarting(cmd =>
				{
                    Log.Info("SetFacebookBusinessIdsCmd command has been sent, data = " + result.RawResult);
				})
                .IfOk(c => Notifier.OnOk())
                .IfError(c => Notifier.OnError())
                .IfFinished(c => Notifier.OnFinished())
                .Execute();
            };
            // Only this one field is requested, so the raw body that is forwarded holds just the
            // business ids and the default id.
            var parameters = new Dictionary<string, string>
            {
                {
                    "fields", "ids_for_business"
                }
            };
            FB.API(query, requestMethod, callback, parameters);
        }
    }
}
