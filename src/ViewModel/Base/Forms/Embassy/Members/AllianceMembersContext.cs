/*
 * Fills a member list for the alliance id held in the form state. When that id matches the user's
 * loaded alliance, Refresh takes the members from the user's own membership data. Otherwise it
 * reuses the members cached from an earlier server load of the same id, or it starts a
 * GetAllianceCmd. On success that command stores the id and members and marks the form dirty, so
 * the next Refresh finds them in the cache. IsLoading is raised while the command runs.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    /// <summary>
    /// Members list of the alliance in the state: the user's own alliance comes from the user's
    /// membership data, any other alliance is loaded from the server once per opening.
    /// </summary>
    public class AllianceMembersContext : FormContext<AllianceMembersContext.State>
    {
        public class State
        {
            public long AllianceId;
        }

        public readonly ContextList<UserNoteContext> Members = new ContextList<UserNoteContext>();
        public readonly IntProperty MembersCount = new IntProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        /// <summary>
        /// Id and members from the last successful server fetch; they are replaced only by a later
        /// fetch that returns complete membership data.
        /// </summary>
        private long? _loadedAllianceId;
        private List<AllianceMember> _loadedMembers;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            if (user.Alliance.UserInAlliance && !user.Alliance.IsLoading)
                Subscriber.Enable(user.Alliance.Membership.MembersChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // A form is refreshed once on creation, before it is opened with the alliance to show.
            if (CurrentState == null)
                return;
            var allianceId = CurrentState.AllianceId;

            if (user.Alliance.UserInAlliance && !user.Alliance.IsLoading && user.Alliance.Id == allianceId)
            {
                SetMembers(user.Alliance.Membership.Members);
                return;
            }

            // The id is null before any fetch, so the comparison fails and a fetch starts.
            if (_loadedAllianceId == allianceId)
            {
                SetMembers(_loadedMembers);
                return;
            }

            new GetAllianceCmd(allianceId)
                .IfStarting(cmd => IsLoading.Set(true))
                .IfOk(cmd =>
                {
                    var output = ((GetAllianceCmd)cmd).Response.Dto;
                    // An incomplete response leaves both the cache and the shown list as they
                    // were.
                    if (output == null || output.AllianceData == null || output.AllianceData.MembershipData == null)
                        return;
                    // The cache is keyed by the id the server returned, and the next Refresh
                    // compares it with the state's id.
                    _loadedAllianceId = output.AllianceId;
                    _loadedMembers = output.AllianceData.MembershipData.Members;
                    MarkAsDirty();
                })
                .IfFinished(cmd => IsLoading.Set(false))
                .Execute();
        }

        private void SetMembers(IEnumerable<AllianceMember> members)
        {
            // A null member list shows as an empty list with a count of zero.
            var ids = members == null ? new List<long>() : members.Select(m => m.UserId).ToList();
            Members.GetSetter(ids).Set<UserNoteContext>();
            MembersCount.Set(ids.Count);
        }
    }
}
