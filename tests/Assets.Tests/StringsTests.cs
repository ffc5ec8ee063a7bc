#if WEB_IN_BUILD
using Assets.Model.Common.Localization;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.Views.Base.Popups;
using Assets.Views.Popups;
using Xunit;
using static Assets.Tests.StartFixture;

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
                var popup = Opened<AuthorizationPopup>();
                popup.Context.Email.Set(string.Empty);
                popup.Context.OnEnter();
            });

            string shown = null;
            try
            {
                _start.WaitFor(() => (shown = Opened<AlertPopup>()?.Context.Message.Value) != null, "the alert");
                Assert.Equal(SceneId.Main, _start.OnMainThread(() => AppViewModel.CurrentScene));
            }
            finally
            {
                _start.OnMainThread(AppViewModel.CloseAllPopups);
            }
            Assert.False(string.IsNullOrEmpty(expected));
            Assert.Equal(expected, shown);
        }
    }
}
#endif
