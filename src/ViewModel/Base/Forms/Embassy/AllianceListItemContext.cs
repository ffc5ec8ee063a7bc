/*
 * Backs one row of an alliance list, which can be a plain alliance entry or a pending invitation.
 * Set fills the alliance note and emblem for an id; SetIvitation builds on Set and adds the
 * invitation, its row index and the inviter's name. Row actions either go to the owner through the
 * OnRemoveInvitationClick callback, send an accept command guarded by _canAccept, or open the
 * embassy or the alliance description form, depending on whether the player belongs to this
 * alliance.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using AllianceDescriptionContex = Assets.ViewModel.Forms.AllianceDescription.AllianceDescriptionContex;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Forms.Embassy
{
    public class AllianceListItemContext : SimpleContext
    {
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly IntProperty ItemIndex = new IntProperty();
        public readonly Property<UserAllianceInvitation> Invitation = new Property<UserAllianceInvitation>();
        public readonly StringProperty InviterName = new StringProperty();
        public readonly StringProperty HeaderText = new StringProperty();
        public readonly BoolProperty ShowHeader = new BoolProperty();
        public readonly BoolProperty IsInvitation = new BoolProperty();

        /// <summary>
        /// Guards against sending the accept command twice; it is cleared when the command starts
        /// and restored only on error.
        /// </summary>
        private bool _canAccept;

        /// <summary>
        /// Set by the owning list. It receives the row index and the invitation so the owner can
        /// remove the matching entry.
        /// </summary>
        public Action<int, UserAllianceInvitation> OnRemoveInvitationClick;

        public long AllianceId { get; protected set;}

        public void Set(UserReadContext user, long allianceId)
	    {
	        AllianceId = allianceId;
            AllianceNote.Set(user, allianceId, true);
            // The emblem is set only when the alliance note is already cached; without a note,
            // only the id and the note context are filled.
            var note = AppModel.AllianceNotes[allianceId];
            if (note == null)
            {
                return;
            }
            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, note.Name);
        }

        public void SetIvitation(UserReadContext user, UserAllianceInvitation invitation, int index,
            bool canAcceptInvate = true)
        {
            // Null arguments leave the row unchanged.
            if (user == null || invitation == null)
            {
                return;
            }
            _canAccept = canAcceptInvate;
            // Must run before the invitation fields, since it sets AllianceId, which
            // OnAcceptInvite uses.
            Set(user, invitation.AllianceId);
            IsInvitation.Set(true);
            ItemIndex.Set(index);
            Invitation.Set(invitation);
            // The inviter's name is filled only if that user's note is cached; otherwise the
            // previous value stays.
            UserNote note = AppModel.UserNotes[invitation.InviterUserId];
            if (note != null)
            {
                InviterName.Set(note.SectorName);
            }
        }

        public void SetHeader(string header)
        {
            ShowHeader.Set(true);
            HeaderText.Set(header);
        }

        public void OnRemoveInvite()
        {
            // With no handler attached, the click is ignored.
            if (OnRemoveInvitationClick != null)
            {
                OnRemoveInvitationClick(ItemIndex.Value, Invitation.Value);
            }
        }

        public void OnAcceptInvite()
        {
            if(_canAccept)
                new AcceptAllianceInvitationCmd(AllianceId)
                    .IfStarting(cmd =>
                    {
                        // Cleared at start so that repeated taps while the request is in flight
                        // fall through to the alert branch.
                        _canAccept = false;
                    })
                    .IfError(cmd =>
                    {
                        // Re-enabled only on error; after a success, later taps show the alert
                        // instead.
                        _canAccept = true;
                    })
                    .Execute();
            else
            {
                // Shown when accepting is not allowed, whether from the canAcceptInvate argument
                // or from an accept already sent.
                AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
                {
                    Buttons = DialogResult.Ok,
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-embassy-alliance-joinNewAllianceOfOld")
                });
            }
        }

        public void LockActionButton(AllianceNoteContext.ButtonType buttonType)
        {
            // Any other button type is ignored.
            switch (buttonType)
            {
                case AllianceNoteContext.ButtonType.JoinAcademy:
                    AllianceNote.LockJoinAllianceButton();
                    break;
                case AllianceNoteContext.ButtonType.SendRequest:
                    AllianceNote.LockSendRequestButton();
                    break;
            }
        }

        public virtual void OnClick()
        {
            bool isAllianceMember;
            // Membership is read in its own scope so the user context is disposed before a form
            // opens.
            using (UserReadContext user = AppModel.ReadUser())
            {
                isAllianceMember = IsAllianceMember(user);
            }
            if (isAllianceMember)
            {
                // Members go to the alliance info tab of the embassy; anyone else gets the public
                // description of this alliance.
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State{TabToOpen = EmbassyContext.Tab.AllianceInfo});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State { AllianceId = AllianceId });
            }
        }

        private bool IsAllianceMember(UserReadContext user)
        {
            return user.Alliance.HasAlliance && user.Alliance.Id==AllianceId;
        }
    }
}
