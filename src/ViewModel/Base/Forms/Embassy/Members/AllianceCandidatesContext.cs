/*
 * Shows the join requests pending for the user's own alliance and sends accept or decline commands
 * for them. Subscribe always listens for alliance changes, and it adds the request list's change
 * event only while the user is in a loaded alliance, so Refresh runs again when that state flips.
 * Refresh maps the requests to user ids and fills the candidate list and its flag. Before building
 * a command, the accept and decline handlers look the request up by user id in a fresh read of the
 * current user.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    /// <summary>
    /// Join requests received by the user's alliance; each candidate can be accepted or
    /// declined, or all declined at once.
    /// </summary>
    public class AllianceCandidatesContext : FormContext
    {
        public readonly ContextList<UserNoteContext> Candidates = new ContextList<UserNoteContext>();
        public readonly BoolProperty HasCandidates = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            if (user.Alliance.UserInAlliance && !user.Alliance.IsLoading)
                Subscriber.Enable(user.Alliance.Membership.RequestsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Outside an alliance, or while it is loading, the list is emptied instead of reading
            // Membership, which the code only reads under this same check.
            var ids = user.Alliance.UserInAlliance && !user.Alliance.IsLoading
                ? user.Alliance.Membership.Requests.Select(r => r.UserId).ToList()
                : new System.Collections.Generic.List<long>();
            Candidates.GetSetter(ids).Set<UserNoteContext>();
            HasCandidates.Set(ids.Count > 0);
        }

        public void OnAccept(long userId)
        {
            // An id with no matching request, such as one that was already handled, sends no
            // command.
            var request = FindRequest(userId);
            if (request != null)
                new AcceptAllianceRequestCmd(request).Execute();
        }

        public void OnDecline(long userId)
        {
            // As with accept, a user id without a pending request is ignored.
            var request = FindRequest(userId);
            if (request != null)
                new DeclineAllianceRequestCmd(request).Execute();
        }

        public void OnDeclineAll()
        {
            new DeclineAllAllianceRequestsCmd().Execute();
        }

        /// <summary>
        /// Returns null when the user has no loaded alliance or no request from userId; the using
        /// block disposes the read context before the result is returned.
        /// </summary>
        private static AllianceRequest FindRequest(long userId)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!user.Alliance.UserInAlliance || user.Alliance.IsLoading)
                    return null;
                return user.Alliance.Membership.Requests.FirstOrDefault(r => r.UserId == userId);
            }
        }
    }
}
