using System.Collections.Generic;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Technologies
{
    /// <summary>
    /// The user's researched technologies, one scene object per technology type.
    /// </summary>
    public class TechnologyCenter : IUpdatable<TechnologyCenter>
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

        public int CalcHash()
        {
            return UpdatableUtils.CalcHash(ReasearchedTechnologies, o => o.CalcHash());
        }
    }
}
