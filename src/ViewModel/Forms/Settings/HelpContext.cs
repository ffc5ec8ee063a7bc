/*
 * Backs a help screen. On initialize it reports the open-help quest action and shows each
 * community link only when its localized URL is non-empty. It then keeps the support reply count
 * current by subscribing to its change event. Button handlers pass control to the support service
 * or open the localized URLs.
 */
using System;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Forms.Settings
{
    public class HelpContext : RefreshableContext
    {
        public readonly IntProperty SupportReplaysCount = new IntProperty();
        public readonly BoolProperty IsForumEnabled = new BoolProperty();
        public readonly BoolProperty IsFacebookGroupEnabled = new BoolProperty();
        public readonly BoolProperty IsGooglePlusGroupEnabled = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            // Reports opening help for quest progress every time the context initializes.
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenHelp, 0);
            // An empty localized URL hides the matching link; the same key is read again at click
            // time.
            IsForumEnabled.Set(!String.IsNullOrEmpty(Localizer.Instance.Localize("common-forum-baseUrl")));
            IsFacebookGroupEnabled.Set(!String.IsNullOrEmpty(Localizer.Instance.Localize("common-facebook-groupUrl")));
            IsGooglePlusGroupEnabled.Set(!String.IsNullOrEmpty(Localizer.Instance.Localize("common-googlePlus-groupUrl")));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Each change of the reply count triggers Refresh, which copies the new count.
            Subscriber.Enable(AppViewModel.Support.OnReplayCountChange);
        }

        protected override void Refresh(UserReadContext user)
        {
            SupportReplaysCount.Set(AppViewModel.Support.SupportReplyCount);
        }

        public void OnHelp()
        {
            AppViewModel.Support.ShowFaqSection();
        }

        public void OnAsk()
        {
            AppViewModel.Support.ShowConversation();
        }

        public void OnForum()
        {
            // The URL is read at click time rather than cached from Initialize.
            Application.OpenURL(Localizer.Instance.Localize("common-forum-baseUrl"));
        }

        public void OnFacebookGroupClick()
        {
            Application.OpenURL(Localizer.Instance.Localize("common-facebook-groupUrl"));
        }

        public void OnGooglePlusGroupClick()
        {
            Application.OpenURL(Localizer.Instance.Localize("common-googlePlus-groupUrl"));
        }
    }
}
