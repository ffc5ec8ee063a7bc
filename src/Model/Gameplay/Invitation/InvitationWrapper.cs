/*
 * Gives editable access to the user's invitation data in GameData.InvitationData on top of the
 * read-only base. The sent list is handed out by reference, so edits to it change the stored data
 * directly. The construction block count can be set, and a server copy can be merged in through
 * Update.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Invitation
{
    public class InvitationWrapper : InvitationWrapperReadOnly
    {
        public InvitationWrapper(User user) : base(user)
        {
        }

        public List<SocialInvitation> SentInvitations
        {
            get { return GameData.InvitationData.SentInvitations; }
        }

        public int ConstructionBlocks
        {
            get { return GameData.InvitationData.ConstructionBlockCount; }
            set
            {
                // Creates the data object on first write so the count has somewhere to be stored.
                if (GameData.InvitationData == null)
                    GameData.InvitationData = new UserInvitationData();
                GameData.InvitationData.ConstructionBlockCount = value;
            }
        }

        public void Update(UserInvitationData invitationData)
        {
            GameData.InvitationData.Update(UserEditContext.Current, invitationData);
        }
    }
}
