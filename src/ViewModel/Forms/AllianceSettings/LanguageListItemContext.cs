/*
 * Builds one row of the language chooser list. The list fills each row through Set(State), which
 * stores the click callback and the banned flag and then passes the language, its flag sprite from
 * LanguageSpriteHelper and the selected flag to the three-argument Set. That Set looks up the
 * language's display name in a fixed table and stores the language value. A click marks the row as
 * selected and reports its language through the callback.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.AllianceSettings
{
    public class LanguageListItemContext : SimpleContext, ISettableContext<LanguageListItemContext.State>
    {
        public class State
        {
            public AllianceLanguage Language;
            public bool Selected;
            public bool Banned;
            /// <summary>
            /// Callback that receives the clicked row's language; when it is null, clicks are
            /// ignored.
            /// </summary>
            public Action<AllianceLanguage> OnItemClick;
        }

        public void Set(State state)
        {
            OnItemClick = state.OnItemClick;
            IsBanned.Set(state.Banned);
            // The sprite lookup and the name lookup both use Dictionary indexers, so a language
            // with no entry in either table throws KeyNotFoundException.
            Set(state.Language, LanguageSpriteHelper.CountriesSprites[state.Language], state.Selected);
        }

        public Action<AllianceLanguage> OnItemClick;
        public AllianceLanguage LanguageValue { get; private set; }

        public readonly BoolProperty ItemSelected = new BoolProperty();
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly StringProperty Language = new StringProperty();
        public readonly StringProperty Sprite = new StringProperty();

        /// <summary>
        /// Display names written in each language's own script. Japanese and Japanese2 share the
        /// same label, so those two rows differ only in their sprite.
        /// </summary>
        protected readonly Dictionary<AllianceLanguage, string> Languages = new Dictionary<AllianceLanguage, string>()
                                                                                {
                                                                                    {AllianceLanguage.English, "English"},
                                                                                    {AllianceLanguage.German, "Deutsch"},
                                                                                    {AllianceLanguage.Spanish, "Español"},
                                                                                    {AllianceLanguage.French, "Français"},
                                                                                    {AllianceLanguage.Italian, "Italiano"},
                                                                                    {AllianceLanguage.Russian, "Русский"},
                                                                                    {AllianceLanguage.Portuguese, "Português"},
                                                                                    {AllianceLanguage.Chinese, "中文"},
                                                                                    {AllianceLanguage.Korean, "한국어"},
                                                                                    {AllianceLanguage.Japanese, "日本語"},
                                                                                    {AllianceLanguage.Chinese2, "繁體中文"},
                                                                                    {AllianceLanguage.Japanese2, "日本語"}
                                                                                };

        public LanguageListItemContext Set(AllianceLanguage language, string sprite, bool selected)
        {
            ItemSelected.Set(selected);
            Sprite.Set(sprite);
            LanguageValue = language;
            // AllianceLanguage.None has no entry here, so callers must map it to a real language
            // first, as the settings form does.
            Language.Set(Languages[language]);
            return this;
        }

        public void OnClick()
        {
            // Without a callback, the click does not even change the selection.
            if (OnItemClick == null) return;
            // Only this row is marked; this method does not clear the selection on other rows.
            ItemSelected.Set(true);
            OnItemClick(LanguageValue);
        }
    }
}
