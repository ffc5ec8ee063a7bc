#if WEB_IN_BUILD
using System;
using Assets.Model.Base.Common.SocialInteraction.Viber;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.PVPQuest;
using Assets.Views.Base.Popups;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// A screen opened under a second name of its type loads the prefab of the first name and
    /// shows the program's view, in the player's frames; the event forms open on the tab asked
    /// for and fill it.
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

        /// <summary>
        /// The PvP quest's personal tab, once filled, is no longer loading.
        /// </summary>
        [Fact]
        public void PvpQuestPersonalTabEndsLoadingOnceFilled()
        {
            _start.WaitForMainScene();
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.PvpQuestForm, new PvpQuestContext.State()));
            try
            {
                var pvp = _start.Form<PvpQuestContext>(FormType.PvpQuestForm);
                _start.OnMainThread(() => pvp.TabIndex.Set((int)PvpQuestContext.Tab.PersonalInfo));
                _start.WaitFor(() => pvp.PersonalInfo.StepBonusesList.Count > 0, "the personal tab filled");
                _start.OnMainThread(() => Assert.False(pvp.PersonalInfo.IsLoading.Value));
            }
            finally
            {
                _start.CloseAll();
            }
        }
    }
}
#endif
