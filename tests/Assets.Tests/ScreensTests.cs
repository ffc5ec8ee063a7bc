#if WEB_IN_BUILD
using System;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.Views.Base.Popups;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// A screen opened under a second name of its type loads the prefab of the first name and
    /// shows the program's view, in the player's frames; an event form opens on the tab asked for.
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

        /// <summary>
        /// The global mission opened on its ratings tab shows that tab from its first refresh.
        /// </summary>
        [Fact]
        public void GlobalMissionOpensOnTheTabItsStateAsksFor()
        {
            _start.WaitForMainScene();
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.GlobalMissionForm,
                new GlobalMissionContext.State { TabToOpen = GlobalMissionContext.Tab.Ratings }));
            try
            {
                var mission = _start.Form<GlobalMissionContext>(FormType.GlobalMissionForm);
                _start.WaitFor(() => mission.GlobalMissionState.Value != 0, "the mission's first refresh");
                _start.OnMainThread(() => Assert.Equal((int)GlobalMissionContext.Tab.Ratings, mission.TabIndex.Value));
            }
            finally
            {
                _start.CloseAll();
            }
        }
    }
}
#endif
