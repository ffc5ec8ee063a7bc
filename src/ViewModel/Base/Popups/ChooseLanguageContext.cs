/*
 * Backs a popup that lists the enabled languages and lets the user pick one. The State carries the
 * preselected language and the callback that receives the choice. Set fills the list with the
 * State's language selected, and OnClick stores a clicked language and moves the selection mark.
 * OnApplyClick closes the popup before passing the chosen language to the callback.
 */
using System;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Forms.AllianceSettings;
using System.Collections.Generic;
using Language = Assets.Model.Gameplay.Alliances.Data.AllianceLanguage;

namespace Assets.ViewModel.Base.Popups
{
    public class ChooseLanguageContext : PopupContext<ChooseLanguageContext.State>
    {
        public readonly Collection<LanguageListItemContext> LanguageListItems = new Collection<LanguageListItemContext>();

        public class State
        {
            public Language AllianceLanguage;
            public Action<Language> OnLanguageChoosen;
        }

        public ChooseLanguageContext()
        {
        }

        protected override void Set()
        {
            LanguageListItems.Set(GetLanguages());
        }

        /// <summary>
        /// Items are produced lazily, each with OnClick as its handler, and selection is decided
        /// against the State's language at enumeration time.
        /// </summary>
        private IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
            foreach (var language in AppModel.Settings.GetEnabledLanguages())
            {
                yield return new LanguageListItemContext.State()
                {
                    Language = language,
                    OnItemClick = OnClick,
                    Selected = (language == CurrentState.AllianceLanguage)
                };
            }
        }

        /// <summary>
        /// Every item is updated so that only those whose LanguageValue equals the clicked language
        /// stay selected.
        /// </summary>
        protected void OnClick(Language language)
        {
            CurrentState.AllianceLanguage = language;
            foreach (var context in LanguageListItems)
            {
                context.ItemSelected.Set(context.LanguageValue == language);
            }
        }

        public void OnApplyClick()
        {
            ClosePopup();
            // The callback may be null, in which case apply only closes the popup.
            if (CurrentState.OnLanguageChoosen != null)
                CurrentState.OnLanguageChoosen(CurrentState.AllianceLanguage);
        }
    }
}
