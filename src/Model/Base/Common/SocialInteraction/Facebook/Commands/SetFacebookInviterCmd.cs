/*
 * Links the current user to the Facebook user who invited them, in two server calls run one after
 * the other. RealCmd sends the Facebook inviter id and reads back the inviter's game user id.
 * StartGameCmd then records that user as inviter, through a social id built from it and tagged as
 * Facebook. Both inner commands switch their notifiers to sync mode. This wrapper reports through
 * its own notifier, and both OnOk and OnError finish it.
 */
using Assets.Model.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using JetBrains.Annotations;
using Json = Assets.Serialization;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    public class SetFacebookInviterCmd : WrapperCmd
    {
        readonly string _fbInviterId;

        public SetFacebookInviterCmd([NotNull] string fbInviterId) : base("SetInviterCmd") {
            _fbInviterId = fbInviterId;
        }

        public override void Execute() {
            Notifier.OnStarting();
            StartAuthCmd();
        }

        void StartAuthCmd() {
            var cmd = new RealCmd(_fbInviterId);
            cmd
                .SwitchNotifierToSyncMode()
                .IfOk(c => {
                    var dto = ((RealCmd) c).Dto;
                    long? inviterUserId = dto.InviterUserId;
                    // A reply without an inviter user id counts as a failure, so OnError runs with
                    // a null FaultDto.
                    if (inviterUserId == null) {
                        OnError(null);
                        return;
                    }

                    StartGameCmd(inviterUserId.Value);
                })
                .IfError(c => OnError(c.FaultDto))
                .Execute();
        }

        void StartGameCmd(long inviterUserId) {
            var cmd = new SetUserInviterCmd(AuthManager.CreateSocialId(inviterUserId), SocialInvitationNetworkId.Facebook);
            cmd
                .SwitchNotifierToSyncMode()
                .IfOk(_ => OnOk())
                .IfError(c => OnError(c.Response.FaultDto))
                .Execute();
        }

        /// <summary>
        /// Stores the fault for callers before raising error, then finished.
        /// </summary>
        void OnError(FaultDto dto) {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        void OnOk() {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        #region Api types

        class Input {
            /// <summary>
            /// The server expects the inviter id under the short JSON key "r".
            /// </summary>
            [Json.Json("r")]
            public string InviterId;
        }

        class Output {
            [Json.Json("i")]
            public long? InviterUserId;
        }

        class RealCmd : BaseAuthExtCmd<Input, Output>
        {
            public RealCmd(string inviterId) : base("SetFacebookInviterExt", true)
            {
                var input = new Input();
                input.InviterId = inviterId;
                Init(input);
            }
        }

        #endregion
    }
}
