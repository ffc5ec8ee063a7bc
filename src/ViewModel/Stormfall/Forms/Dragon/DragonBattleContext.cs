/*
 * Drives the battle tab of the dragon form. It turns the user's dragon data and the dragon feature
 * settings into bindable properties for health, energy, points and popup state, and it sends the
 * refresh, hit and purchase commands. Refresh fills the properties, while Subscribe and
 * RefreshOnNormalized keep the EnergyRefreshTime countdown ticking only when hits are used up or
 * the daily fight limit is reached. CheckAndExecuteDragonRefreshing decides when to ask for a
 * fresh monster or fresh hits, and _isHitsOrDragonRefreshSent lets ExecuteHitsRefreshing keep only
 * one DragonRefreshMonsterCmd pending. Hit and load animations go to the
 * DragonInfoAnimationContext passed in by the owning form.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base.Forms.Dragon;
using Assets.Model.Common.Misc;
using DateFormatModes = Assets.ViewModel.Base.Common.Misc.DateFormatModes;
using MiniBankHelper = Assets.Model.Common.Misc.MiniBankHelper;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
    public class DragonBattleContext : RefreshableContext
    {
        public class DragonHit
        {
            public int Damage;
        }

        /// <summary>
        /// Shared with the owning DragonInfoContext, so the monster animation shown on the form
        /// reacts to hits made here.
        /// </summary>
        private readonly DragonInfoAnimationContext _animationContext;

        /// <summary>
        /// True from sending DragonRefreshMonsterCmd until it finishes. It blocks a second send,
        /// and in Refresh it keeps the out-of-hits popup up after the hits timer has run out but
        /// before the refresh has finished.
        /// </summary>
        private bool _isHitsOrDragonRefreshSent;
        /// <summary>
        /// Holds the day of the last day-change refresh. It starts at the DateTime default, so the
        /// first check with the fight limit reached always counts as a new day.
        /// </summary>
        private DateTime _currentDate;

        public readonly IntProperty Health = new IntProperty();
        public readonly IntProperty MaxHealth = new IntProperty();
        public readonly FloatProperty HealthPart = new FloatProperty();
        public readonly IntProperty Points = new IntProperty();
        public readonly BoolProperty IsKilled = new BoolProperty();
        public readonly FloatProperty Energy = new FloatProperty();
        public readonly BoolProperty IsHitTaken = new BoolProperty();
        public readonly BoolProperty MissTrigger = new BoolProperty();
        public readonly BoolProperty BattlesExpired = new BoolProperty();
        public readonly BoolProperty ShowPopup = new BoolProperty();
        public readonly StringProperty EnergyRefreshTime = new StringProperty();
        public readonly IntProperty EnergyPrice = new IntProperty();
        public readonly IntProperty PrizePoints = new IntProperty();

        public DragonBattleContext(DragonInfoAnimationContext animationContext)
        {
            _animationContext = animationContext;
        }

        /// <summary>
        /// Per-tick refresh is enabled only while a countdown matters: hits at zero with
        /// HitsRefreshTime still ahead, or the daily fight limit reached with time left before the
        /// next server-UTC midnight. A refresh check then runs on every subscription.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            var allHitsUsed = user.Dragon.HitsCount == 0 && GetLeftHitsRefreshSeconds(user) > 0;
            var notAllBattlesFinished = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay &&
                                        GetLeftBattlesRefreshSeconds(user) > 0;

            if (allHitsUsed || notAllBattlesFinished)
            {
                Subscriber.EnableOnNormalized(user);
            }

            CheckAndExecuteDragonRefreshing(user);
        }

        protected override void OnEnabled()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SetUnit(user);
            }
        }

        /// <summary>
        /// Runs on each normalization tick: it updates the countdown text and repeats the refresh
        /// check, so the refresh is sent on the first tick after a timer reaches zero.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ResetDynamicData(user);
            CheckAndExecuteDragonRefreshing(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            var health = user.Dragon.GetCurrentMonsterHealth();

            // Health is a double, so the monster counts as killed when its health is within
            // double.Epsilon of zero.
            var isKilled = Math.Abs(health) <= double.Epsilon;
            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            var isHitsExpired = user.Dragon.HitsCount == 0;
            var leftHitsRefreshSeconds = GetLeftHitsRefreshSeconds(user);
            // Keeps the popup for zero hits while the timer is running, and also after it has run
            // out if the refresh command has not finished yet.
            bool isHitsExpiredAndNotRefreshed = isHitsExpired && (leftHitsRefreshSeconds > 0 || _isHitsOrDragonRefreshSent);

            Health.Set((int)health);
            // MaxHealth is fixed at 100, so HealthPart is health divided by 100; a health of 35
            // gives 0.35.
            MaxHealth.Set(100);
            HealthPart.Set(Health.Value / (float)MaxHealth.Value);
            // Set reports whether the value changed, which the check below relies on.
            var isKilledChanged = IsKilled.Set(isKilled);
            Points.Set((int)user.Dragon.Points);
            // Energy is the fraction of the configured maximum; 3 hits with MaxHits 5 gives 0.6.
            Energy.Set(user.Dragon.HitsCount / (float)AppModel.Settings.Features.Dragon.MaxHits);
            BattlesExpired.Set(battlesExpired);
            EnergyPrice.Set((int)AppModel.Settings.Features.Dragon.HitsRefreshPrice);
            PrizePoints.Set((int)user.Dragon.BattleRewardPoints);
            ShowPopup.Set(isKilled || battlesExpired || isHitsExpiredAndNotRefreshed);

            // Reloads the unit when the monster goes from killed to alive, so the animation leaves
            // the death pose.
            if (isKilledChanged && !isKilled)
            {
                SetUnit(user);
            }

            if (isHitsExpiredAndNotRefreshed || battlesExpired)
            {
                ResetDynamicData(user);
            }
        }

        /// <summary>
        /// The order of checks matters. With the fight limit reached and a new server day, a
        /// refresh is sent at once and the day is recorded, so this fires once per day. Otherwise a
        /// refresh goes out only when hits are zero, the hits timer has elapsed, the limit is not
        /// reached and the monster is alive. Example: 0 hits, timer at -3 s, fights under the limit
        /// and health 40 sends it; with health 0 nothing is sent here, and OnGetReward sends it
        /// instead.
        /// </summary>
        private void CheckAndExecuteDragonRefreshing(UserReadContext user)
        {
            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            if (battlesExpired)
            {
                // Compares days on server UTC time, not on the device clock.
                var isNewDay = _currentDate.Date != AppModel.ServerTime.UtcNow.Date;
                if (isNewDay)
                {
                    _currentDate = AppModel.ServerTime.UtcNow;
                    ExecuteHitsRefreshing();
                    return;
                }
            }

            var isHitsExpired = user.Dragon.HitsCount == 0;
            if (!isHitsExpired)
            {
                return;
            }

            var leftRefreshSeconds = GetLeftHitsRefreshSeconds(user);
            var isHitsRefreshComplete = leftRefreshSeconds <= 0;
            if (!isHitsRefreshComplete)
            {
                return;
            }

            if (battlesExpired)
            {
                return;
            }

            var health = user.Dragon.GetCurrentMonsterHealth();
            var isKilled = Math.Abs(health) <= double.Epsilon;
            if (isKilled)
            {
                return;
            }

            ExecuteHitsRefreshing();
        }

        /// <summary>
        /// For the countdown, the wait for the daily limit takes precedence over the wait for hits.
        /// With neither wait, or with a negative remainder, the text shows zero.
        /// </summary>
        private void ResetDynamicData(UserReadContext user)
        {
            var leftRefreshSeconds = 0d;
            
            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            if (battlesExpired)
            {
                leftRefreshSeconds = GetLeftBattlesRefreshSeconds(user);
            }
            else
            {
                var isHitsExpired = user.Dragon.HitsCount == 0;
                if (isHitsExpired)
                {
                    leftRefreshSeconds = GetLeftHitsRefreshSeconds(user);
                }
            }

            EnergyRefreshTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(leftRefreshSeconds > 0 ? leftRefreshSeconds : 0), DateFormatModes.ThreeValues));
        }

        /// <summary>
        /// Returns the seconds from the user's normalization time to HitsRefreshTime, which turns
        /// negative once that time has passed. With no refresh time it returns 0, which callers
        /// treat as no wait.
        /// </summary>
        private double GetLeftHitsRefreshSeconds(UserReadContext user)
        {
            var timeToEndTimeHits = user.Dragon.HitsRefreshTime;
            if (!timeToEndTimeHits.HasValue)
            {
                return 0d;
            }

            return (user.Dragon.HitsRefreshTime.Value - user.Normalization.Time).TotalSeconds;
        }

        /// <summary>
        /// Returns the seconds from the normalization time to the next midnight of server UTC time;
        /// a normalization time of 22:30 gives 5400.
        /// </summary>
        private double GetLeftBattlesRefreshSeconds(UserReadContext user)
        {
            var time = AppModel.ServerTime.UtcNow;
            return (time.Date.AddDays(1) - user.Normalization.Time).TotalSeconds;
        }
        
        private void SetUnit(UserReadContext user)
        {
            // The unit loads in its death pose when every entry in Hits is marked used, and also
            // when Hits is empty.
            _animationContext.LoadUnit(user.Dragon.MonsterId, user.Dragon.Hits.All(hit => hit.Used));
        }

        private void ExecuteHitsRefreshing()
        {
            if (_isHitsOrDragonRefreshSent)
            {
                return;
            }

            // Set before Execute, so a command that finishes synchronously still clears it.
            _isHitsOrDragonRefreshSent = true;

            var command = new DragonRefreshMonsterCmd();
            command.IfFinished(_ =>
            {
                _isHitsOrDragonRefreshSent = false;
                MarkAsDirtyAndResubscribe();
            });
            command.Execute();
        }

        /// <summary>
        /// Buying hits has no pending guard. When it finishes, the context is marked dirty and
        /// resubscribes, so counts and ticking are worked out again.
        /// </summary>
        private void ExecuteHitsBuying()
        {
            var command = new DragonBuyHitsCmd();
            command.IfFinished(_ => MarkAsDirtyAndResubscribe());

            command.Execute();
        }

        /// <summary>
        /// Makes a hit on the editable user model. It resubscribes when there is no hit result or
        /// hits drop to zero, since that is when the ticking condition in Subscribe can change;
        /// otherwise it only marks dirty.
        /// </summary>
        public void OnHit()
        {
            IsHitTaken.Set(true);

            using (var user = AppModel.EditUserOrUseCurrent())
            {
                var resultHit = user.Dragon.TryMakeHit();

                if (resultHit == null || user.Dragon.HitsCount == 0)
                {
                    MarkAsDirtyAndResubscribe();
                }
                else
                {
                    MarkAsDirty();
                }

                if (resultHit != null)
                {
                    if (resultHit.Damage > 0)
                    {
                        // A hit with positive damage plays the hit animation with the remaining
                        // health; zero damage is treated as a miss.
                        _animationContext.Hit(user.Dragon.GetCurrentMonsterHealth(), resultHit.Damage, resultHit.Points);
                    }
                    else
                    {
                        MissTrigger.Set(false); // Need to turn off if hit is missed
                        MissTrigger.Set(true);
                        MissTrigger.Set(false);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the gold price with MiniBankHelper first and stops if that returns false. Hits
        /// are bought only from the confirmation popup's callback.
        /// </summary>
        public void OnBuyEnergy()
        {
            var resources = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.HitsRefreshPrice);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!MiniBankHelper.CheckAndOpen(user, resources))
                {
                    return;
                }
            }
            
            AppViewModel.Popups.Open(
                PopupType.PurchaseConfirmationPopup,
                PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                    resources, 
                    ExecuteHitsBuying));
        }

        /// <summary>
        /// Collecting the reward sends the same monster refresh, under the same pending guard.
        /// </summary>
        public void OnGetReward()
        {
            ExecuteHitsRefreshing();
        }
    }
}
