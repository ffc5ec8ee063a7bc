using System;
using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Normalization;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Technologies
{
    /// <summary>
    /// The user's researched technologies, one scene object per technology type.
    /// </summary>
    public class TechnologyCenter : INormalizable, IUpdatable<TechnologyCenter>
    {
        [Json("r")] public List<SceneObject> ReasearchedTechnologies = new List<SceneObject>();

        /// <summary>
        /// Technologies are matched by TypeId; each one added or removed raises the wrapper's
        /// OnChanged.
        /// </summary>
        public void Update(UserEditContext user, TechnologyCenter other)
        {
            UpdatableUtils.Update(user, ref ReasearchedTechnologies, other.ReasearchedTechnologies, (t, o) => t.TypeId == o.TypeId,
                (u, o) => u.Technologies.OnChanged.Enqueue(o),
                (u, o) => u.Technologies.OnChanged.Enqueue(o));
        }

        /// <summary>
        /// The research that finishes first, not after the given time.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            SceneObject next = null;
            foreach (var technology in ReasearchedTechnologies)
            {
                var finishTime = technology.ConstructionInfo == null ? null : technology.ConstructionInfo.ConstructionFinishTime;
                if (!finishTime.HasValue || finishTime.Value > time) continue;
                next = technology;
                time = finishTime.Value;
            }
            return next == null ? null : new NEventTechnologyFinished(next, time);
        }

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(ReasearchedTechnologies, o => o.CalcHash());
        }
    }
}
