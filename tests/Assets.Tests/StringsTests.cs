#if WEB_IN_BUILD
using System;
using System.Threading;
using Assets.Model.Common.Localization;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.Views.Base.Popups;
using Assets.Views.Popups;
using Xunit;

namespace Assets.Tests
{
    /// <summary>
    /// The program's own input checks take an empty localized message for "no error", so they
    /// work only when the strings file holds their keys.
    /// </summary>
    [Collection("Start")]
    public class StringsTests
    {
        private readonly StartFixture _start;

        public StringsTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Enter with an empty e-mail in the authorization popup opens an alert with the file's
        /// text and does not restart into the sign-in.
        /// </summary>
        [Fact]
        public void AuthorizationPopupRefusesAnEmptyEmail()
        {
            string expected = null;
            _start.OnMainThread(() =>
            {
                expected = Localizer.Instance.Localize("forms-registration-errorEmptyEmail");
                AppViewModel.Popups.OpenSync(PopupType.AuthorizationPopup);
                var popup = UnityEngine.Object.FindObjectOfType<AuthorizationPopup>();
                popup.Context.Email.Set(string.Empty);
                popup.Context.OnEnter();
            });

            string shown = null;
            for (var i = 0; i < 100 && shown == null; i++)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(20));
                _start.OnMainThread(() =>
                {
                    var alert = UnityEngine.Object.FindObjectOfType<AlertPopup>();
                    if (alert != null && alert.IsOpened)
                        shown = alert.Context.Message.Value;
                });
            }

            _start.OnMainThread(() =>
            {
                Assert.Equal(SceneId.Main, AppViewModel.CurrentScene);
                AppViewModel.CloseAllPopups();
            });
            Assert.False(string.IsNullOrEmpty(expected));
            Assert.Equal(expected, shown);
        }
    }
}
#endif
