/*
 * Shows the public description of the alliance whose id is in the state, and decides which action
 * buttons the user sees. Refresh reads the alliance note from AppModel.AllianceNotes and works out
 * whether to show the academy join button or the membership request button. It also stores the
 * owner's user id for WriteToAllianceLead. The send and join handlers hide their button once their
 * command succeeds.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.AllianceDescription
{
    public class AllianceDescriptionContex : FormContext<AllianceDescriptionContex.State>
    {
        public class State
        {
            public long AllianceId;
        }

        public readonly AllianceInfoControlContext AllianceInfoControl = new AllianceInfoControlContext();
        public readonly BoolProperty ShowRequestButton = new BoolProperty();
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();

        /// <summary>
        /// Owner user id taken from the alliance note; it stays -1 until the first Refresh.
        /// </summary>
        private long _currentAllianceLeadId = -1;

        protected override void Refresh(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceDescriptionForm-formTitle"));

            var note = AppModel.AllianceNotes[CurrentState.AllianceId];
            // When the alliance sets no required level, the global minimum member level from
            // static data is used.
            var requiredLvl = note.RequiredMemberLevel != null ? note.RequiredMemberLevel.Value : StaticData.Current.AllianceData.MinimumMemberLevel;
            _currentAllianceLeadId = note.OwnerUserId;

            var capacity = note.AcademyData.CurrentCapacity;

            // The join button appears only for a user who is in no alliance, and only while the
            // academy capacity is nonzero.
            ShowJoinAllianceButton.Set(!user.Alliance.UserInAlliance && capacity != 0);

            // The request button needs all of the following: no pending request to this alliance,
            // the user is not a leader of an alliance, the user's level is at least the required
            // level, and the academy capacity is zero. For example, a user at level 10 facing a
            // requirement of 15 gets no request button.
            if (!user.Alliance.UserAllainceRequests.Any(u => u.AllianceId == CurrentState.AllianceId) &&
                !(user.Alliance.UserInAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader) &&
                user.Experience.Level >= requiredLvl &&
                (capacity == 0 && !ShowJoinAllianceButton.Value))
            {
                ShowRequestButton.Set(true);
            }
            else
            {
                ShowRequestButton.Set(false);
            }

            AllianceInfoControl.Set(user, CurrentState.AllianceId, false, false);
        }

        public void OnSendRequest()
        {
            new AddAllianceRequestCmd(CurrentState.AllianceId).
                IfOk(cmd =>
                {
                    // Hides the button after a successful request so that the same request is not
                    // sent twice.
                    ShowRequestButton.Set(false);
                }).Execute();
        }

        public void OnJoinAlliance()
        {
            new AllianceJoinAcademyCmd(AppModel.AllianceNotes[CurrentState.AllianceId]).
            IfOk(cmd =>
                     {
                         ShowJoinAllianceButton.Set(false);
                     }).Execute();
        }

        public void WriteToAllianceLead()
        {
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State {UserId = _currentAllianceLeadId});
        }
    }
}
