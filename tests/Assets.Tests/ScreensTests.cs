#if WEB_IN_BUILD
using System;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Popups;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// A screen opened under a second name of its type loads the prefab of the first name and
    /// shows the program's view, in the player's frames.
    /// </summary>
    [Collection("Start")]
    public class ScreensTests
    {
        private readonly StartFixture _start;

        public ScreensTests(StartFixture start)
        {
            _start = start;
        }

        [Fact]
        public void AlertOpenedUnderSecondNameShowsItsView()
        {
            _start.OnMainThread(() =>
            {
                var alerts = AppViewModel.Alerts;
                alerts.OpenSync(PopupType.ViberInvitationAlert, new ViberInvitationAlertPopupContext.State
                {
                    UserNote = new ViberNote { NextInvitationAvaliable = DateTime.UtcNow.AddYears(1) }
                });

                Assert.Equal(PopupType.ViberInvitationAlertPopup, alerts.OpenedPopupType);
                Assert.True(UnityEngine.Object.FindObjectOfType<ViberInvitationAlertPopup>().IsOpened);
                alerts.CloseAllPopups();
            });
        }
    }
}
#endif
