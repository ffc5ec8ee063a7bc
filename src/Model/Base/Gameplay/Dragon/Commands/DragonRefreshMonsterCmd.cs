/*
 * Refreshes the dragon's monster and hits. PreEdit saves the dragon fields that Undo restores,
 * starts a hit refresh timer when the hits run out, refills the hits once that timer is due, and
 * may finish the current monster, awarding points and setting health for the next one. Edit then
 * takes the hit list, monster id and refresh time from the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Base.Gameplay.Effects;
namespace Assets.Model.Base.Gameplay.Dragon.Commands
{
    public class DragonRefreshMonsterCmd : UserEditCmd<DragonRefreshMonsterCmd.Output>
    {
        private int _prevMonsterId;

        private int _prevHitsCount;

        private int _prevFightsCount;

        private double _prevPointsCount;

        private double _prevMonsterMaxHealth;

        private DateTime? _prevHotRefreshTime;

        private DateTime? _prevLastRefreshTime;

        public DragonRefreshMonsterCmd()
        {
            this.Init("Dragon.RefreshMonster");
        }

        /// <summary>
        /// The seven saved values cover every dragon field that PreEdit and BuildMonster may
        /// change, plus the monster id that Edit sets.
        /// </summary>
        protected override void PreEdit(UserEditContext user)
        {
            this._prevMonsterId = user.Dragon.MonsterId;
            this._prevHitsCount = user.Dragon.HitsCount;
            this._prevFightsCount = user.Dragon.TodayFightsCount;
            this._prevPointsCount = user.Dragon.Points;
            this._prevMonsterMaxHealth = user.Dragon.MonsterMaxHealth;
            this._prevHotRefreshTime = user.Dragon.HitsRefreshTime;
            this._prevLastRefreshTime = user.Dragon.LastRefreshTime;
            // With no hits left and no timer running, a timer starts from server UTC now; its
            // length is the configured hours passed through GetConstructionTicks3 with the
            // hit-refresh power effect.
            if (user.Dragon.HitsCount <= 0)
            {
                DateTime? hitsRefreshTime = user.Dragon.HitsRefreshTime;
                if (!hitsRefreshTime.HasValue)
                {
                    TimeSpan refreshDuration = TimeSpan.FromHours(AppModel.Settings.Features.Dragon.HitsRefreshTimeInHours);
                    double powerEffect = user.Effect.GetPowerEffect(EffectTypeId.DragonHitRefreshTime);
                    long ticks = ConstructionData.GetConstructionTicks3(refreshDuration, powerEffect);
                    user.Dragon.HitsRefreshTime = new DateTime?(AppModel.ServerTime.UtcNow.AddTicks(ticks));
                }
            }
            DateTime? scheduledRefreshTime = user.Dragon.HitsRefreshTime;
            // A refill needs no hits left and a timer due by the normalization time; e.g. hits at
            // 0 and a timer at 10:00 with a normalization time of 10:05 refill to the maximum and
            // clear the timer.
            if (user.Dragon.HitsCount <= 0 && scheduledRefreshTime.HasValue && scheduledRefreshTime.Value <= user.Normalization.Time)
            {
                user.Dragon.HitsCount = AppModel.Settings.Features.Dragon.MaxHits;
                user.Dragon.HitsRefreshTime = default(DateTime?);
            }
            this.BuildMonster(user);
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Output output)
        {
            // A null hit list in the output leaves the current hits in place, but the refresh time
            // is always overwritten, even with null.
            if (output.Hits != null)
            {
                user.Dragon.SetHits(output.Hits);
            }
            user.Dragon.MonsterId = output.MonsterId;
            user.Dragon.HitsRefreshTime = output.HitsRefreshTime;
            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user)
        {
            // Puts back every field saved at the start of PreEdit.
            user.Dragon.MonsterId = this._prevMonsterId;
            user.Dragon.HitsCount = this._prevHitsCount;
            user.Dragon.TodayFightsCount = this._prevFightsCount;
            user.Dragon.Points = this._prevPointsCount;
            user.Dragon.MonsterMaxHealth = this._prevMonsterMaxHealth;
            user.Dragon.HitsRefreshTime = this._prevHotRefreshTime;
            user.Dragon.LastRefreshTime = this._prevLastRefreshTime;
            user.Dragon.OnChanged.Enqueue();
            return;
        }

        private void BuildMonster(UserEditContext user)
        {
            // The daily fight count resets when the last refresh fell on a different UTC date from
            // server now; with no last refresh it is left as it is.
            DateTime? lastRefreshTime = user.Dragon.LastRefreshTime;
            if (lastRefreshTime != null && lastRefreshTime.Value.Date != AppModel.ServerTime.UtcNow.Date)
            {
                user.Dragon.TodayFightsCount = 0;
            }
            // The monster is finished only when every hit is used, which also holds for an empty
            // hit list, and today's fights are still under the cap.
            if (user.Dragon.Hits.All((Hit x) => x.Used) && user.Dragon.TodayFightsCount < AppModel.Settings.Features.Dragon.MaxFightsPerDay)
            {
                // The final hit is worth max health times the last-hit coefficient; e.g. 1000
                // health and a coefficient of 0.2 add 200 points, which are also reported to
                // global events.
                double hit = user.Dragon.MonsterMaxHealth * AppModel.Settings.Features.Dragon.MonsterLastHitPowerCoef;
                user.Dragon.Points += hit;
                user.GlobalEvents.DragonMonsterHit(hit);
                // Health is recomputed for the next monster, and the refresh time and the fight
                // count are recorded.
                user.Dragon.MonsterMaxHealth = DragonRefreshMonsterCmd.GetMonsterMaxHealth(user);
                user.Dragon.LastRefreshTime = new DateTime?(AppModel.ServerTime.UtcNow);
                user.Dragon.TodayFightsCount++;
            }
        }

        private static double GetMonsterMaxHealth(UserEditContext user)
        {
            double powerEffect = user.Effect.GetPowerEffect(EffectTypeId.DragonPoints);
            // A percent bonus: a base of 1000 with a power effect of 25 gives 1000 × 1.25 = 1250.
            return AppModel.Settings.Features.Dragon.MonsterMaxHealth * (1.0 + powerEffect / 100.0);
        }

        /// <summary>
        /// Result applied by Edit, each field under a short JSON key.
        /// </summary>
        public class Output
        {
            [JsonAttribute("s")]
            public List<Hit> Hits;

            [JsonAttribute("j")]
            public DateTime? HitsRefreshTime;

            [JsonAttribute("m")]
            public int MonsterId;
        }
    }
}
