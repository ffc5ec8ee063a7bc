namespace Assets.Model.Base.Gameplay.Login
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.SocialInteraction.Facebook;
    using Assets.Build;
    using Assets.Serialization;
    using Network.AuthServer;
    using Network.GameServer;
    using Network.GameServer.Dto;
    using Assets.Model.Gameplay.Users.Notes;

    public class GetFacebookUsersCmd
        : WrapperCmd<GetFacebookUsersCmd.Output>
    {
        public GetFacebookUsersCmd(List<long> fbUsers)
            : base("GetSocialIdsForFacebookIds")
        {
            _fbUsers = fbUsers;
        }

        private readonly List<long> _fbUsers;

        public override void Execute()
        {
            Notifier.OnStarting();

            new RealGetFacebookUsersCmd(_fbUsers)
                .SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                    {
                        var realCmd = ((RealGetFacebookUsersCmd)cmd);

                        Dto = realCmd.Response.Dto;
                        
                        if (Dto != null && Dto.FacebookIdToSocialId != null)
                        {
                            AppModel.Social.Facebook.Notes.UpdateSocialIds(Dto.FacebookIdToSocialId);
                            if (AppModel.IsActive)
                            {
                                var notesToGet = AppModel.Social.Facebook.Notes.Get(n => !string.IsNullOrEmpty(n.SocialId) && AppModel.UserNotes.GetBySocialId(n.SocialId) == null);
                                if (notesToGet.Count > 0)
                                {
                                    new UserGetNotesCmd(notesToGet.Select(n => n.SocialId))
                                        .SwitchNotifierToSyncMode()
                                        .IfOk(c => OnOk())
                                        .IfError(c => OnError(c.Response.FaultDto))
                                        .Execute();
                                }
                                else
                                {
                                    OnOk();
                                }
                            }
                            else
                            {
                                OnOk();
                            }
                        }
                        else
                        {
                            OnOk();
                        }
                    })
                .IfError(c => OnError(c.Response.FaultDto))
                .Execute();
        }

        private void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        public class RealGetFacebookUsersCmd
            : AuthCmd<Input, Output>
        {
            public RealGetFacebookUsersCmd(List<long> fbUsers)
            {
                var dto = new Input
                    {
                        AppId = BuildSettings.ApplicationId,
                        FacebookIds = fbUsers.ToArray()
                    };

                Init("GetSocialIdsForFacebookIds", dto);
            }
            protected override void OnOk()
            {
            }
        }

        #region DTO
        public class Input
        {
            [Json("a")]
            public int AppId;
            [Json("f")]
            public long[] FacebookIds;
        }

        public class Output
        {
            [Json("f")]
            public Dictionary<long, long> FacebookIdToSocialId;
        }
        #endregion
    }
}
