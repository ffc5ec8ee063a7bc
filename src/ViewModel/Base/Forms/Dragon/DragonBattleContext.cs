/*
 * Drives the battle tab of the dragon form. It reads the dragon's state from the user model and
 * exposes health, energy, points and popup flags as bindable properties, and it forwards hits and
 * unit loads to the animation context passed to the constructor. Subscribe listens for time
 * normalization only while a countdown is pending, and may start a monster refresh through
 * DragonHelpers. Refresh recomputes every property, while ResetDynamicData only rewrites the
 * countdown text. The buy and refresh commands call MarkAsDirtyAndResubscribe when they finish, so
 * the new state is picked up.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonBattleContext : RefreshableContext
    {
        public class DragonHit
        {
            public int Damage;
        }

        /// <summary>
        /// Fixed at 100, matching the literal 100 that HealthPart divides by in Refresh; a health
        /// of 37 gives HealthPart 0.37.
        /// </summary>
        private const int MaxEnemyHealth = 100;
        private readonly DragonInfoAnimationContext _animationContext;
        /// <summary>
        /// Prevents a second DragonRefreshMonsterCmd while one is pending, and keeps restoringHits
        /// true while the request is in flight even after the countdown reaches zero.
        /// </summary>
        private bool _isHitsOrDragonRefreshSent;
        /// <summary>
        /// Passed by ref to DragonHelpers.CheckAndExecuteDragonRefreshing from both Subscribe and
        /// RefreshOnNormalized, so whatever the helper stores in it persists between those calls.
        /// </summary>
        private DateTime _currentDate;

        public readonly IntProperty Health = new IntProperty();
        public readonly IntProperty MaxHealth = new IntProperty();
        public readonly FloatProperty HealthPart = new FloatProperty();
        public readonly IntProperty Points = new IntProperty();
        public readonly BoolProperty IsKilled = new BoolProperty();
        public readonly FloatProperty Energy = new FloatProperty();
        public readonly BoolProperty BattlesExpired = new BoolProperty();
        public readonly BoolProperty ShowPopup = new BoolProperty();
        public readonly StringProperty EnergyRefreshTime = new StringProperty();
        public readonly IntProperty EnergyPrice = new IntProperty();
        public readonly IntProperty PrizePoints = new IntProperty();

        public readonly TriggerProperty OnHitTaken = new TriggerProperty();

        public DragonBattleContext(DragonInfoAnimationContext animationContext)
        {
            _animationContext = animationContext;
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Normalized ticks are needed only while a countdown runs: either hits are empty and a
            // hits refresh is still pending, or today's fights have reached the limit and a
            // battles refresh is pending.
            var needToRefreshOnHitsNormalized = user.Dragon.HitsCount == 0 && user.Dragon.GetLeftHitsRefreshSeconds() > 0;
            var needToRefreshOnBattlesNormalized = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay && user.Dragon.GetLeftBattlesRefreshSeconds() > 0;

            if (needToRefreshOnHitsNormalized || needToRefreshOnBattlesNormalized)
                Subscriber.EnableOnNormalized(user);

            Subscriber.Enable(user.Dragon.OnChanged);

            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
        }

        protected override void OnEnabled()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                SetUnit(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            ResetDynamicData(user);

            DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref _currentDate, ExecuteHitsRefreshing);
        }

        protected override void Refresh(UserReadContext user)
        {
            var currentHealth = user.Dragon.GetCurrentMonsterHealth();
            // Health is a double; the monster counts as killed only when the value is within
            // double.Epsilon of zero, which in practice means exactly zero.
            var monsterKilled = Math.Abs(currentHealth) <= double.Epsilon;

            var battlesExpired = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;

            var emptyHits = user.Dragon.HitsCount == 0;
            var hitsRefreshTime = user.Dragon.GetLeftHitsRefreshSeconds();
            // True when no hits are left and either the refresh countdown is still running or a
            // refresh command is in flight; with HitsCount 0, a countdown of 0 and a pending
            // command, it stays true and keeps the popup shown.
            var restoringHits = emptyHits && (hitsRefreshTime > 0 || _isHitsOrDragonRefreshSent);

            // The cast truncates, so a health of 37.9 displays as 37.
            Health.Set((int)currentHealth);
            MaxHealth.Set(MaxEnemyHealth);

            HealthPart.Set((float)currentHealth / 100);
            // Set reports whether the value changed, so the unit below is reloaded only when the
            // kill state switches.
            var monsterKilledChanged = IsKilled.Set(monsterKilled);

            Points.Set((int)user.Dragon.Points);
            // Energy is the fraction of the hit maximum; 3 hits out of 10 gives 0.3. The float
            // cast avoids integer division, which would give 0.
            Energy.Set((float)user.Dragon.HitsCount / AppModel.Settings.Features.Dragon.MaxHits);
            BattlesExpired.Set(battlesExpired);

            EnergyPrice.Set((int)AppModel.Settings.Features.Dragon.HitsRefreshPrice);
            PrizePoints.Set((int)user.Dragon.BattleRewardPoints);

            ShowPopup.Set(monsterKilled || battlesExpired || restoringHits);

            //состояние изменилось и дракон не мертвый, загружаем нового
            if (monsterKilledChanged && !monsterKilled)
                SetUnit(user);

            // The countdown text is recomputed only when a countdown can matter to the popup.
            if (restoringHits || battlesExpired)
                ResetDynamicData(user);
        }

        /// <summary>
        /// The daily-limit countdown takes priority over the hits countdown; when fights remain and
        /// hits are not empty, time is 0 and the text is left unchanged.
        /// </summary>
        private void ResetDynamicData(UserReadContext user)
        {
            double time;
            var isDailyLimitExceeded =
                user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;

            if (isDailyLimitExceeded)
                time = user.Dragon.GetLeftBattlesRefreshSeconds();
            else
                time = user.Dragon.HitsCount == 0 ? user.Dragon.GetLeftHitsRefreshSeconds() : 0;

            //обновляем только если выходит нормализация(уменьшается время реадаптации попаданий) или запрос на обновление вернул ошибку
            //иначе реадаптация выбрасывает кучу событий обновления формы
            if (time > 0)
                EnergyRefreshTime.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(time), DateFormatModes.ThreeValues));
        }

        private void SetUnit(UserReadContext user)
        {
            // The unit loads dead when every hit is used; All returns true on an empty Hits list,
            // so an empty list also loads it dead.
            _animationContext.LoadUnit(user.Dragon.MonsterId, user.Dragon.Hits.All(hit => hit.Used));
        }

        void ExecuteHitsBuying()
        {
            var cmd = new DragonBuyHitsCmd();
            cmd.IfFinished(MarkAsDirtyAndResubscribe)
                .Execute();
        }

        public void ExecuteHitsRefreshing()
        {
            if (_isHitsOrDragonRefreshSent)
                return;

            // Set before Execute, so a command that finishes synchronously still clears it.
            _isHitsOrDragonRefreshSent = true;

            var cmd = new DragonRefreshMonsterCmd();
            cmd.IfFinished(() =>
            {
                _isHitsOrDragonRefreshSent = false;
                MarkAsDirtyAndResubscribe();
            })
                .Execute();
        }

        public void OnHit()
        {
            OnHitTaken.Set();

            using (var user = AppModel.EditUserOrUseCurrent())
            {
                var hit = user.Dragon.TryMakeHit();

                // If the hit failed or the last hit was just spent, resubscribe so Subscribe can
                // re-evaluate whether to enable normalized ticks for the hits countdown; otherwise
                // a plain dirty mark is enough.
                if (hit == null || user.Dragon.HitsCount == 0)
                    MarkAsDirtyAndResubscribe();
                else
                    MarkAsDirty();

                // The animation receives the health left after the hit, so a value of zero plays
                // the death animation.
                if (hit != null)
                    _animationContext.Hit(user.Dragon.GetCurrentMonsterHealth(), hit.Damage, hit.Points);
            }
        }

        public void OnBuyEnergy()
        {
            // The purchase command runs only through OnOkCallback, after the gold price check in
            // MiniBankHelper.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.HitsRefreshPrice),
                OnOkCallback = ExecuteHitsBuying
            });
        }

        public void OnGetReward()
        {
            // Claiming the reward sends the same monster refresh, so the in-flight guard applies
            // to it too.
            ExecuteHitsRefreshing();
        }
    }
}
