/*
 * Backs the help section of the settings screen. Initialize reports the help-opened quest
 * completion and turns on each community link only when its localized URL is non-empty; Facebook
 * also needs the Facebook integration to be usable. Subscribe enables the support reply-count and
 * purchase change events, and Refresh reads those same two sources for the unread reply count and
 * the pending-payments flag. Most click handlers report an advertising event and an analytics
 * guide-button event before opening the FAQ, the support form or an external page.
 */
using Assets.Dependencies.Kayako;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Common.Analytics.Data;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Base;
using Assets.Views;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class HelpContext : RefreshableContext
    {
        /// <summary>
        /// Stays at its default unless video playback is available when Initialize runs.
        /// </summary>
        public readonly StringProperty LearningVideoYoutubeId = new StringProperty();
        public readonly BoolProperty IsForumEnabled = new BoolProperty();
        public readonly BoolProperty IsFacebookGroupEnabled = new BoolProperty();
        public readonly BoolProperty IsGooglePlusGroupEnabled = new BoolProperty();
        public readonly BoolProperty IsInstagramEnabled = new BoolProperty();
        public readonly BoolProperty IsTwitterEnabled = new BoolProperty();
        public readonly BoolProperty HasUnprocessedPayments = new BoolProperty();
        public readonly IntProperty SupportRepliesCount = new IntProperty();


        #region Initialize Methods
        protected override void Initialize(UserReadContext user)
        {
            // Runs on every Initialize, so the completion is attempted each time the help screen
            // is set up.
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenHelp);

            if (AppView.Video.IsAvaliable)
                LearningVideoYoutubeId.SetLocalizedValue("forms-settings-help-video_id");

            // Each link flag depends only on whether its localized URL key resolves to a non-empty
            // string, so a locale can hide a link by leaving that key empty.
            IsForumEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-forum-baseUrl")));
            // Facebook is the only link that also needs the integration's CanUse; a URL alone is
            // not enough.
            IsFacebookGroupEnabled.Set(AppViewModel.Facebook.CanUse && !string.IsNullOrEmpty(Localizer.Instance.Localize("common-facebook-groupUrl")));
            IsGooglePlusGroupEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-googlePlus-groupUrl")));
            IsTwitterEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-twitter-groupUrl")));
            IsInstagramEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-instagram-groupUrl")));
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh reads the support reply count and the payments state, so these are the two
            // change events enabled here.
            Subscriber.Enable(AppViewModel.KayakoSupport.OnReplyCountChange);
            Subscriber.Enable(AppModel.Payments.OnPurchasesChange);
        }
        #endregion


        #region Refresh methods
        protected override void Refresh(UserReadContext user)
        {
            // When Kayako support cannot be used the badge is forced to 0, whatever UnreadCount
            // holds.
            SupportRepliesCount.Set(KayakoSupportManager.CanUse ? AppViewModel.KayakoSupport.UnreadCount : 0);
            HasUnprocessedPayments.Set(AppModel.Payments.HasPayments);
        }
        #endregion


        #region User actions
        public void OnHelp()
        {
            // The in-app FAQ form is used when it can be shown; otherwise the generic support FAQ
            // section opens, and that branch reports no advertising or analytics event.
            if (AppViewModel.KayakoSupport.CanShowFaq())
            {
                AppViewModel.Forms.Open(FormType.FaqForm, AppViewModel.KayakoSupport.Faq);
                AppModel.Advertising.ReportFaqShow();

                AppModel.Analytics.TrackGuideButton(GuideButtonType.GameGuide);
            }
            else
                AppViewModel.Support.ShowFaqSection();
        }
        public void OnAsk()
        {
            // Analytics is tracked inside the callback passed to OpenSupportForm, so when it is
            // recorded depends on that method.
            AppViewModel.KayakoSupport.OpenSupportForm(() => 
                AppModel.Analytics.TrackGuideButton(GuideButtonType.Support));
        }
        public void OnForum()
        {
            AppModel.Advertising.ReportForumShow();
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Forum);
            // Uses the same key that Initialize checked, so the button is only enabled when this
            // URL is non-empty.
            Application.OpenURL(Localizer.Instance.Localize("common-forum-baseUrl"));
        }
        public void OnFacebookGroupClick()
        {
            AppModel.Advertising.ReportFacebookGroupShow();
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Facebook);
            string nativeUrl = Localizer.Instance.Localize("common-facebook-nativeGroupUrl");
            // Gets both a native-app URL and the web group URL from localization.
            MobileUtility.TryOpenNativeApp(nativeUrl, Localizer.Instance.Localize("common-facebook-groupUrl"));
        }
        public void OnGooglePlusGroupClick()
        {
            // Unlike the other link handlers, it opens the URL directly and reports no advertising
            // or analytics event.
            Application.OpenURL(Localizer.Instance.Localize("common-googlePlus-groupUrl"));
        }
        public void OnInstagramClick()
        {
            AppModel.Advertising.ReportInstagramShow();
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Instagram);
            MobileUtility.TryOpenNativeApp(Localizer.Instance.Localize("common-instagram-nativeGroupUrl"), Localizer.Instance.Localize("common-instagram-groupUrl"));
        }
        public void OnTwitterClick()
        {
            // Reports and tracks before opening, in the same order as the Facebook and Instagram
            // handlers.
            AppModel.Advertising.ReportTwitterShow();
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Twitter);
            string nativeUrl = Localizer.Instance.Localize("common-twitter-nativeGroupUrl");
            nativeUrl = null;
            MobileUtility.TryOpenNativeApp(nativeUrl, Localizer.Instance.Localize("common-twitter-groupUrl"));
        }
        public void OnPaymentsProcessingClick()
        {
            // If no payments remain, the flag is cleared right away, which corrects a stale true
            // left by the last Refresh, and nothing else runs.
            if (!AppModel.Payments.HasPayments)
            {
                HasUnprocessedPayments.Set(false);
                return;
            }

            // Puts the waiting view into the Blocked state before lost purchases are processed;
            // this method does not reset it.
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            AppModel.Advertising.ReportProcessPaymentsShow();
            AppModel.Analytics.TrackGuideButton(GuideButtonType.ProcessPaymants);
            AppModel.Payments.ProcessLost();
        }
        #endregion
    }
}
