/*
 * Turns one virality invite into a localized invitation line that names the target server cluster,
 * its locale and the inviter. Set finds the cluster whose Id matches the invite's ToCluster and
 * resolves the inviter's display name from Facebook friends or Viber notes. If any of these
 * lookups fails, Set returns early and Invitation keeps whatever value it had.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.SocialInteraction;
using Assets.Model.Common.SocialInteraction;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class InvitationItemContext : SimpleContext, ISettableContext<ViralityInvite>
    {
        #region Fields
        public readonly StringProperty Invitation = new StringProperty(); 
        #endregion


        #region Setup methods
        public void Set(ViralityInvite invite)
        {
            var clusters = AppModel.Auth.GetClusters();
            // A null invite or a null cluster list ends the call without touching Invitation.
            if (invite == null || clusters == null)
                return;

            var cluster = clusters.FirstOrDefault(c => c.Id == invite.ToCluster);
            string inviter = GetInviterName(invite);

            if (cluster == null || string.IsNullOrEmpty(inviter))
                return;

            // The format arguments are passed in this order: cluster name, cluster locale, inviter
            // name.
            Invitation.Set(Localizer.Instance.Localize("forms-settings-serverSelection-currentServerControl-invitation-details", cluster.Details.Name, cluster.Details.Locale, inviter));
        }
        #endregion


        #region Mics methods
        private static string GetInviterName(ViralityInvite invite)
        {
            // A non-null Facebook id takes precedence: if that friend is not found the result is
            // null, and Viber is not checked.
            if (invite.FromFacebookId != null)
            {
                FacebookNote note = AppModel.Social.Facebook.Friends.FirstOrDefault(f => f.Id == invite.FromFacebookId);
                return note == null ? null : note.Name;
            }

            // Viber is used only when no Facebook id is set and the Viber id is non-empty.
            if (!string.IsNullOrEmpty(invite.FromViberId))
            {
                ViberNote note = AppModel.Social.Viber.Notes.GetByViberId(invite.FromViberId);
                return note == null ? null : note.Name;
            }

            return null;
        }
        #endregion
    }
}
