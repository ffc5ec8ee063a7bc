/*
 * Countdown popup showing how long until a Viber friend can be invited again. Refresh closes it at
 * once when the note has no next-invitation time, and otherwise enables normalization updates.
 * Each RefreshOnNormalized recomputes the remaining time against the user's normalized time and
 * shows it. Once it reaches zero the updates stop and the popup closes.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Popups
{
    public class ViberInvitationAlertPopupContext : PopupContextRefreshable<ViberInvitationAlertPopupContext.State>
    {
        public class State
        {
            /// <summary>
            /// Must be set before the popup opens; Refresh and RefreshOnNormalized read it without
            /// a null check.
            /// </summary>
            public Model.Base.Common.SocialInteraction.Viber.ViberNote UserNote;
        }

        public readonly StringProperty Time = new StringProperty();

#region Initial
        public ViberInvitationAlertPopupContext(){}

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState.UserNote.NextInvitationAvaliable != null)
            {
                Subscriber.EnableOnNormalized();
            }
            else
            {
                Close(true);
            }
        }
#endregion Initial

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (CurrentState.UserNote.NextInvitationAvaliable == null)
            {
                Close(true);
            }
            else
            {
                // For example, a next invitation at 12:00:30 with normalized time 12:00:00 gives
                // 30 seconds.
                var diffTime = ((System.DateTime) CurrentState.UserNote.NextInvitationAvaliable - user.Normalization.Time);
                // Zero counts as expired: updates are disabled and the popup is closed.
                if (diffTime.TotalSeconds <= 0)
                {
                    Subscriber.DisableOnNormalized();
                    Close(true);
                }

                Time.Set(diffTime.GetDateTimeString());
            }
        }

        public void OnClose()
        {
            Close(false);
        }
    }
}
