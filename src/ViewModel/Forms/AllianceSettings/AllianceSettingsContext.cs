/*
 * Edits the current user's alliance settings: the description, the required member level, the
 * language and the academy data. It can also buy a larger member limit. Refresh loads the values
 * from the user's alliance membership, while the language popup callback only changes local state.
 * SaveSettings sends everything in one update command and returns to the previous form on success.
 * IncreaseMembersCapacity looks for the extension exactly 10 members above the current limit and
 * asks for purchase confirmation before extending.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Forms.AllianceSettings
{
    public class AllianceSettingsContext : FormContext<AllianceSettingsContext.State>
    {
        public class State
        {
            public long AllianceId = -1;
        }

        /// <summary>
        /// These bounds are pushed into the bound properties once in Initialize, so the view can
        /// limit its level and academy-size inputs.
        /// </summary>
        private const int MaxLevel = 100;
        private const int MinLevel = 1;
        private const int MaxAcademyPlacesQuantity = 100;
        private const int MinAcademyPlacesQuantity = 1;

        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty MembersLabel = new StringProperty();
        public readonly StringProperty CountryFlag = new StringProperty();
        public readonly BoolProperty ShowIncreaseButton = new BoolProperty();
        public readonly StringProperty MembersCurrentCount = new StringProperty();
        public readonly StringProperty MembersMaxCurrent = new StringProperty();
        public readonly StringProperty AcademyPlacesAvailable = new StringProperty();
        public readonly IntProperty MaxLevelValue = new IntProperty();
        public readonly IntProperty MinLevelValue = new IntProperty();
        public readonly IntProperty MaxAcademyPlaces = new IntProperty();
        public readonly IntProperty MinAcademyPlaces = new IntProperty();
        public readonly IntProperty RequiredLevel = new IntProperty(MinLevel);

        private AllianceAcademyData _allianceAcademyData;
        private AllianceLanguage _language;
        private int _currentMembersLimit;

        protected override void Initialize(UserReadContext user)
        {
            MaxLevelValue.Set(MaxLevel);
            MinLevelValue.Set(MinLevel);
            MaxAcademyPlaces.Set(MaxAcademyPlacesQuantity);
            MinAcademyPlaces.Set(MinAcademyPlacesQuantity);
        }

        protected override void Refresh(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceSettingsForm-formTitle"));
            InfoText.Set(Localizer.Instance.Localize("forms-allianceSettingsForm-infoText"));

            // AllianceLanguage.None is shown as English, so the flag lookup and a later save
            // always have a concrete language.
            _language = user.Alliance.Membership.Language == AllianceLanguage.None ? AllianceLanguage.English : user.Alliance.Membership.Language;
            CountryFlag.Set(LanguageSpriteHelper.CountriesSprites[_language]);
            DescriptionText.Set(user.Alliance.Appearance.ExtendedDescription);
            MembersLabel.Set(Localizer.Instance.Localize("forms-allianceSettingsForm-members"));
            // The member count leaves out trainees.
            MembersCurrentCount.Set(user.Alliance.Membership.Members.Where(m => m.RankId != AllianceMemberRankId.Trainee).ToList().Count);

            // A stored required level below the static minimum is raised to that minimum; for
            // example, a stored 3 with a minimum of 5 shows 5.
            if (user.Alliance.Membership.RequiredMemberLevel != null)
            {
                var requiredLevel = user.Alliance.Membership.RequiredMemberLevel.Value;
                if (requiredLevel < StaticData.Current.AllianceData.MinimumMemberLevel)
                {
                    requiredLevel = StaticData.Current.AllianceData.MinimumMemberLevel;
                }
                RequiredLevel.Set(requiredLevel);
            }
            else
            {
                RequiredLevel.Set(StaticData.Current.AllianceData.MinimumMemberLevel);
            }

            // When the alliance has no academy, 0 places are shown and _allianceAcademyData is not
            // overwritten.
            if (user.Alliance.Academy != null)
            {
                AcademyPlacesAvailable.Set(string.Format("{0} {1}", Localizer.Instance.Localize("forms-allianceSettingsForm-academyPlacesAvailabel"), user.Alliance.Academy.CurrentCapacity));
                _allianceAcademyData = user.Alliance.Academy;
            }
            else
                AcademyPlacesAvailable.Set(string.Format("{0} {1}", Localizer.Instance.Localize("forms-allianceSettingsForm-academyPlacesAvailabel"), 0));

            _currentMembersLimit = user.Alliance.Membership.MembersLimit;

            // The increase button is hidden when the current limit equals the limit of the last
            // entry in the static extension list.
            ShowIncreaseButton.Set(_currentMembersLimit != StaticData.Current.AllianceData.AllianceExtensions.Last().MembersLimit);
            MembersMaxCurrent.Set(_currentMembersLimit);
        }

        public void OnLanguageOpen()
        {
            AppViewModel.Popups.Open(PopupType.ChooseLanguagePopup,
                                     new ChooseLanguageContext.State
                                         {
                                             AllianceLanguage = _language,
                                             OnLanguageChoosen = SetLanguage
                                         });
        }

        /// <summary>
        /// Called back by the language popup; the new choice stays local until SaveSettings sends
        /// it.
        /// </summary>
        private void SetLanguage(AllianceLanguage language)
        {
            _language = language;
            CountryFlag.Set(LanguageSpriteHelper.CountriesSprites[language]);
        }

        public void SetMembersCredentials()
        {
            AppViewModel.Forms.Open(FormType.RankPermissionsForm);
        }

        public void SaveSettings()
        {
            // The regex collapses a run of one repeated separator into a single copy. For example,
            // "a   b" becomes "a b" and "a\n\n\nb" becomes "a\nb". Because \1 must match the
            // captured text exactly, "\r\n\r\n" becomes "\r\n".
            var desc = string.IsNullOrEmpty(DescriptionText.Value) ? string.Empty : Regex.Replace(DescriptionText.Value, "( |\\r?\\n)\\1+", "$1");

            // Without existing academy data, the save sends a new academy record marked as enabled
            // and as ever enabled.
            if (_allianceAcademyData == null)
            {
                _allianceAcademyData = new AllianceAcademyData
                                           {
                                               AcademyEnabled = true,
                                               AcademyWasEverEnabled = true
                                           };
            }

            new UpdateAllianceSettingsCmd(string.Empty, desc, Convert.ToInt32(RequiredLevel.Value), false, _language, _allianceAcademyData).
                IfOk(cmd =>
                          {
                              AppViewModel.Forms.OpenPrevious();
                          }).Execute();
        }

        public void IncreaseMembersCapacity()
        {
            // Only the extension whose limit is exactly the current limit plus 10 is offered; for
            // example, 30 leads to 40. If there is no such entry, the method does nothing.
            var extension = StaticData.Current.AllianceData.AllianceExtensions.FirstOrDefault(e=>e.MembersLimit == _currentMembersLimit + 10);

            if(extension != null)
            {
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, new PurchaseConfirmationContext.State
                    {
                        Resources = extension.Price,
                        Text = Localizer.Instance.Localize("popup-purchaseConformation-increaseMembersCapacityInfoText", extension.MembersLimit),
                        OnOkClick = () =>
                        {
                            // Runs only after the user confirms the purchase. The success handler
                            // shows a message but does not update _currentMembersLimit, which
                            // changes only on the next Refresh.
                            new AllianceExtendCmd(CurrentState.AllianceId, extension)
                                .
                                IfOk(
                                    cmd =>
                                    AppViewModel.Dialogs.OpenMessageBox(
                                        Localizer.Instance.Localize("popup-messageBox-allianceMemenbersCapacityIncreased"),
                                        DialogResult.Ok, true)).Execute();
                        }
                    });
            }
        }
    }
}
