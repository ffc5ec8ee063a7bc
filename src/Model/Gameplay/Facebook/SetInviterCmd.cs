using Assets.Model.Gameplay.Login;
using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Facebook
{
    /// <summary>
    /// Two steps: get the inviter's user id from the auth server, then store it on the game server
    /// as the inviter social id.
    /// </summary>
    public class SetInviterCmd : WrapperCmd
    {
        private readonly FacebookCredentials _credentials;

        public SetInviterCmd(FacebookCredentials credentials) : base("SetInviterCmd")
        {
            _credentials = credentials;
        }

        public override void Execute()
        {
            // Paired with exactly one OnFinished, from either OnOk or OnError.
            Notifier.OnStarting();
            StartAuthCmd();
        }

        private void StartAuthCmd()
        {
            new SetFacebookInviterCmd(_credentials).SwitchNotifierToSyncMode()

                .IfOk(cmd =>
                    {
                        var authCmd = (SetFacebookInviterCmd) cmd;

                        var inviterId = authCmd.Response.Dto.InviterUserId;

                        // A missing inviter is reported as an error with no fault details.
                        if (inviterId == null)
                        {
                            OnError(null);
                            return;
                        }

                        StartGameCmd(inviterId.Value);
                    })

                .IfError(cmd => OnError(cmd.Response.FaultDto))
                .Execute();
        }

        private void StartGameCmd(long inviterUserId)
        {
            // The id is sent with an "um" prefix. For example, user 42 becomes "um42".
            new SetUserInviterCmd("um" + inviterUserId).SwitchNotifierToSyncMode().IfOk(cmd => OnOk()).IfError(cmd => OnError(cmd.Response.FaultDto)).Execute();
        }

        private void OnError(FaultDto dto)
        {
            // Set before the notifier calls so listeners can read it.
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }
    }
}
