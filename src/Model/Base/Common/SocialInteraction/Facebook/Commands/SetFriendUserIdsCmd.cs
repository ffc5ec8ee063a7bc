/*
 * Sends a list of user id strings to the server, then loads notes for the same ids and stores the
 * returned note ids as the user's friend ids. The two calls are chained, so notes are only
 * requested after the server accepts the list. Error popups are turned off on both calls. A
 * failure in either call stores its FaultDto and ends the wrapper with error.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Model.Network.GameServer.Dto;
using JetBrains.Annotations;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
    public class SetFriendUserIdsCmd : WrapperCmd
    {
        readonly List<string> _userIds;

        public SetFriendUserIdsCmd([NotNull] List<string> ids) : base("SetFriendUserIds") {
            _userIds = ids;
        }

        #region IGameCmd
        public override void Execute() {
            Notifier.OnStarting();
            var cmd = new RealCmd(_userIds);
            cmd
                .DisableErrorPopup()
                .IfOk(_ => LoadNotes())
                .IfError(c => OnError(c.Response.FaultDto))
                .Execute();
        }

        void LoadNotes() {
            var cmd = new UserGetNotesCmd(_userIds, true);
            cmd
                .DisableErrorPopup()
                .IfOk(c => {
                    var rc = (UserGetNotesCmd) c;
                    var dto = rc.Response.Dto;
                    // A missing reply or note list still ends in OK, but the stored friend ids are
                    // left as they were.
                    if (dto == null || dto.Notes == null) {
                        OnOk(null);
                        return;
                    }
                    OnOk(dto.Notes.Select(n => n.Id));
                })
                .IfError(c => OnError(c.Response.FaultDto))
                .Execute();
        }

        void OnOk(IEnumerable<long> friendUserIds) {
            // The edit scope is opened even when there is nothing to write, and it is disposed
            // before the notifier reports OK.
            using (var edc = AppModel.EditUser()) {
                if (friendUserIds != null) {
                    edc.KnownUsers.SetFriendUserIds(friendUserIds);
                }
            }
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        void OnError(FaultDto dto) {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        #endregion

        #region IPT_API

        class RealCmd : GameCmdNoResult<List<string>>
        {
            public RealCmd([NotNull] List<string> ids) {
                Init("SetFriendUserIds", ids);
            }

            /// <summary>
            /// Nothing happens on the inner OK; the wrapper continues from its IfOk callback.
            /// </summary>
            protected override void OnOk() {}
        }

        #endregion
    }
}
