/*
 * Offers every AllianceLanguage except None as a list item with its flag sprite, with the State's
 * current language marked as selected. A click stores the language in CurrentState and clears the
 * selection on all other items. Apply closes the popup and hands the stored language to
 * OnLanguageChoosen. Nothing reaches the caller if the popup is closed without Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AllianceSettings;

namespace Assets.ViewModel.Popups
{
    public class ChooseLanguageContext : PopupContext<ChooseLanguageContext.State>
    {
        public class State
        {
            public AllianceLanguage AllianceLanguage;

            public Action<AllianceLanguage> OnLanguageChoosen;
        }

        public readonly Collection<LanguageListItemContext> LanguageListItems = new Collection<LanguageListItemContext>();

        protected override void Set()
        {
            var list = new List<LanguageListItemContext>();

            foreach (var language in Enum.GetValues(typeof (AllianceLanguage)).Cast<AllianceLanguage>().ToList())
            {
                if (language == AllianceLanguage.None)
                    continue;

                var item = new LanguageListItemContext();
                // The flag is looked up in LanguageSpriteHelper.CountriesSprites by language, so
                // each listed language needs an entry there.
                item.Set(language, LanguageSpriteHelper.CountriesSprites[language],
                         language == CurrentState.AllianceLanguage);
                item.OnItemClick += OnClick;
                list.Add(item);
            }

            LanguageListItems.Set(list);
        }

        private void OnClick(AllianceLanguage language)
        {
            CurrentState.AllianceLanguage = language;

            // Only the other items are deselected here. The clicked item's own ItemSelected is not
            // touched by this method.
            foreach (var item in LanguageListItems.Where(item => item.LanguageValue != language))
            {
                item.ItemSelected.Set(false);
            }
        }

        public void OnApplyClick()
        {
            // The popup closes before the callback runs, and the callback receives whatever
            // language was last clicked, or the original one if none was.
            ClosePopup();

            if (CurrentState.OnLanguageChoosen != null)
                CurrentState.OnLanguageChoosen(CurrentState.AllianceLanguage);
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
