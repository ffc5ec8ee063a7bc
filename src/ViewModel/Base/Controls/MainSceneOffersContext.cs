/*
 * Drives the main-scene offer button for a triggered promotion: visibility, timer text, a changing
 * icon and automatic opening of the offer popup. Set keeps the promotion in OfferInfo and, for a
 * new promotion id, builds a queue of distinct random icon ids whose length follows the
 * promotion's length in hours. Normalized refreshes then dequeue icons as hours pass since the
 * promotion was given. OnOfferDeactivated hides the button and stops those refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Triggers.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.ViewModel.Forms.Bank;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Misc;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Controls.Wizard;
using Assets.ViewModel.Common.Contextes;
using Assets.Views.Base.Common;

namespace Assets.ViewModel.Base.Controls
{
    public class MainSceneOffersContext : MainUiButtonContext, ISettableContext2<UserTriggerPromotion>
    {
        public readonly IntProperty IconId = new IntProperty();
        public readonly MainSceneOfferInfoContext OfferInfo = new MainSceneOfferInfoContext();
        private Queue<int> _iconsQueue;

        /// <summary>
        /// Upper bound on icon changes, and also the number of distinct icon ids, 0 to 3.
        /// </summary>
        private const int MaxChangesCount = 4;
        private int _totalChangesCount;

        public void Set(UserReadContext user, UserTriggerPromotion value)
        {
            if (value == null)
                return;

            // The previous valid promotion is read before OfferInfo is replaced. A repeated Set
            // with the same promotion id therefore leaves the icon queue and the Deactivated
            // handler as they were.
            var prevOffer = OfferInfo.GetValidProtomotion(user);
            OfferInfo.Set(user, value);
            var currentOffer = OfferInfo.GetValidProtomotion(user);
            if (currentOffer == null)
                return;

            if (prevOffer != null && prevOffer.PromotionId == currentOffer.PromotionId)
                return;

            IsVisible.Set(OfferInfo.IsActive);

            if (OfferInfo.IsActive)
                OfferInfo.Deactivated += OnOfferDeactivated;

            GenerateIconsQueue(currentOffer);

            MarkAsDirtyAndResubscribe();
        }

        public override void Set(UserReadContext user)
        {
            if (!AppModel.Triggers.Enabled)
                return;

            var promotion = user.Triggers.GetActivePromotion();

            if (promotion == null)
                return;

            if (!promotion.IsActive)
                return;

            Set(user, promotion);
        }

        protected override void Subscribe(UserReadContext user)
        {
            if (OfferInfo.IsProtomotionValid(user))
            {
                Subscriber.EnableOnNormalized();
            }
        }
        
        protected override void Refresh(UserReadContext user)
        {
            var offer = OfferInfo.GetValidProtomotion(user);
            if (offer == null)
                return;

            TimerText.Set(GetTimerText(user));
            // The popup opens by itself only for a promotion still in the Init state, once
            // auto-first-opening conditions are met and no wizard is active.
            if (offer.State == TriggerPromotionStateId.Init
                && AutoFirstOpenContext.IsConditionsSatisfied
                && !HasWizard())
                AppViewModel.Popups.Open(PopupType.OfferPopup, offer);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            base.RefreshOnNormalized(user);

            SetNextIconIfNeed(OfferInfo.GetValidProtomotion(user));
        }

        private static bool HasWizard()
        {
            // Instance is checked for null first, so no active wizard is reported when the manager
            // is absent.
            return SingletonBehavior<WizardManager>.Instance != null && SingletonBehavior<WizardManager>.Instance.HasActiveWizard;
        }

        public override void OnClick()
        {
            UserTriggerPromotion offer;
            using (var user = AppModel.ReadUserOrUseCurrent())
                offer = OfferInfo.GetValidProtomotion(user);

            if (offer == null)
                return;

            AppViewModel.Popups.Open(PopupType.OfferPopup, offer);
        }

        private void OnOfferDeactivated()
        {
            IsVisible.Set(false);
            OfferInfo.Deactivated -= OnOfferDeactivated;
            Subscriber.DisableOnNormalized();
        }

        protected override string GetTimerText(UserReadContext user)
        {
            return GetTime(OfferInfo.TimeLeft);
        }

        protected override bool GetVisibility(UserReadContext user)
        {
            return OfferInfo.IsActive;
        }

        private void GenerateIconsQueue(UserTriggerPromotion promotion)
        {
            if (promotion == null)
                return;

            // Promotion length in whole hours, clamped to 1..4: 0.5 hours gives 1 change, 3.7
            // gives 3, and 10 gives 4.
            var promHours = (promotion.ValidTill - promotion.GivenTime).TotalHours;
            _totalChangesCount = Mathf.Clamp((int) promHours, 1, MaxChangesCount);

            var rnd = new System.Random();
            var used = new bool[MaxChangesCount];
            _iconsQueue = new Queue<int>(_totalChangesCount);

            for (var i = 0; i < _totalChangesCount; i++)
            {
                int nextIcon;
                // Draws until an unused id comes up. This ends because at most MaxChangesCount ids
                // are drawn from MaxChangesCount values.
                do
                {
                    nextIcon = rnd.Next(0, MaxChangesCount);
                } while (used[nextIcon]);

                _iconsQueue.Enqueue(nextIcon);
                used[nextIcon] = true;
            }

            SetNextIconIfNeed(promotion);
        }

        private void SetNextIconIfNeed(UserTriggerPromotion promotion)
        {
            if (_iconsQueue == null || _iconsQueue.Count == 0)
                return;

            if (promotion == null)
                return;

            // Elapsed hours are rounded up and clamped to 1..4, and the queue is drained until its
            // count equals the total minus that number. For a 3-hour promotion with queue [2, 0,
            // 3], IconId becomes 2 at 0.5 hours, 0 at 1.5 hours, and 3 at 2.5 hours, which leaves
            // the queue empty.
            var givenTimeDuration = AppModel.ServerTime.UtcNow - promotion.GivenTime;
            var newChanges = Mathf.Clamp((int)Math.Ceiling(givenTimeDuration.TotalHours), 1, MaxChangesCount);
            var iconsAllowedToShow = _totalChangesCount - newChanges;

            // Two cases leave IconId unchanged. The target is negative when the total is smaller
            // than the clamped elapsed hours, for example total 1 at 2.5 hours. The target is not
            // below the current count when no new hour has begun.
            if (iconsAllowedToShow < 0 || iconsAllowedToShow >= _iconsQueue.Count)
                return;

            while (_iconsQueue.Count - iconsAllowedToShow > 0)
            {
                IconId.Set(_iconsQueue.Dequeue());
            }
        }
    }
}
