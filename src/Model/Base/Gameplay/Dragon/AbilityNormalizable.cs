/*
 * Finds the dragon ability improvement that has finished by a given time and turns it into an
 * ability-finished event stamped with that finish time, through one lazily created shared
 * instance. Nothing is returned while the dragon feature is off or the user has no dragon data.
 */
using System;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Dragon
{
    public class AbilityNormalizable : INormalizable
    {
        private static AbilityNormalizable _instance;
        private static readonly object SyncObj = new object();

        public static AbilityNormalizable Instance
        {
            get
            {
                // The second null test, under the lock, stops two threads that both saw null from
                // each creating an instance.
                if (AbilityNormalizable._instance == null)
                    lock (AbilityNormalizable.SyncObj)
                    {
                        if (AbilityNormalizable._instance == null)
                            AbilityNormalizable._instance = new AbilityNormalizable();
                    }
                return AbilityNormalizable._instance;
            }
        }

        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            if (!AppModel.Settings.Features.Dragon.Enabled || !user.Dragon.HasData)
                return null;
            DateTime time1 = time;
            Ability nextFinishedAbility = this.GetNextFinishedAbility(user, ref time1);
            if (nextFinishedAbility == null)
                return null;
            return new NEventAbilityFinished(nextFinishedAbility, time1);
        }

        /// <summary>
        /// time is both the bound and the result: each match lowers it, so the earliest finish not
        /// after the original time wins, and abilities with no finish time are skipped; e.g. bound
        /// 10:00 and finishes 9:00, 8:00, 9:30 give 8:00.
        /// </summary>
        private Ability GetNextFinishedAbility(UserEditContext user, ref DateTime time)
        {
            Ability ability = null;
            foreach (Ability candidate in user.Dragon.Abilities)
            {
                DateTime? finishTime = candidate.ConstructionInfo.ConstructionFinishTime;
                if ((finishTime.HasValue ? new bool?(finishTime.Value <= time) : new bool?()).GetValueOrDefault())
                {
                    ability = candidate;
                    time = finishTime.Value;
                }
            }
            return ability;
        }
    }
}
