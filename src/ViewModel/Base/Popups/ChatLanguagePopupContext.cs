/*
 * Extends the language chooser for chat. It lists the enabled languages as the base class does,
 * but flags each language whose regional chat room has a ban still running at server time.
 * IsBanned is set when any language is banned.
 */
using System.Collections.Generic;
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

namespace Assets.ViewModel.Base.Popups
{
    public class ChatLanguagePopupContext : ChooseLanguageContext
    {
        public readonly BoolProperty IsBanned = new BoolProperty();
        public readonly BoolProperty IsCancelable = new BoolProperty(true);

        private bool _isAnyBanned;

        public ChatLanguagePopupContext() {}

        protected override void Set()
        {
            // _isAnyBanned is written while the lazy GetLanguages sequence is enumerated, so it
            // holds a meaningful value for IsBanned only after LanguageListItems.Set has walked
            // that sequence.
            _isAnyBanned = false;
            LanguageListItems.Set(GetLanguages());
            IsBanned.Set(_isAnyBanned);
        }

        private IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
            foreach (var language in AppModel.Settings.GetEnabledLanguages())
            {
                var banned = false;
                var banInfo = AppModel.Chat.GetBanInfo(AppModel.Chat.GetRegionalRoomId(language));

                // A ban counts only when its end time is later than server now; a missing or
                // expired end time leaves the language unbanned.
                if (banInfo != null && banInfo.BannedUnil != null &&
                    banInfo.BannedUnil.Value > AppModel.ServerTime.UtcNow)
                {
                    banned = true;
                    _isAnyBanned = true;
                }

                yield return new LanguageListItemContext.State
                {
                    Banned = banned,
                    Language = language,
                    Selected = (language == CurrentState.AllianceLanguage),
                    OnItemClick = OnClick
                };
            }
        }
    }
}
