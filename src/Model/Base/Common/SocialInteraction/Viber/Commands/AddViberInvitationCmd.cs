using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Invitation;

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    /// <summary>
    /// Invites a Viber friend: a social invitation like any other, after which the friend can be
    /// invited again only when the invitation timeout has passed.
    /// </summary>
    public class AddViberInvitationCmd : SendSocialInvitationCmd
    {
        private readonly string _viberId;

        public AddViberInvitationCmd(string viberId)
            : base(CreateInvitation(viberId))
        {
            _viberId = viberId;
        }

        private static SocialInvitation CreateInvitation(string viberId)
        {
            var note = AppModel.Social.Viber.Notes.GetByViberId(viberId);
            return new SocialInvitation {UserSocialId = viberId, Name = note == null ? null : note.Name};
        }

        protected override void Edit(UserEditContext user, SocialInvitation[] input, Output output)
        {
            base.Edit(user, input, output);
            var note = AppModel.Social.Viber.Notes.GetByViberId(_viberId);
            if (note != null)
            {
                note.NextInvitationAvaliable = user.Normalization.Time + InvitationWrapperReadOnly.SendInviteToSamePersonTimeout;
            }
        }
    }
}
