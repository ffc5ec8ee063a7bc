/*
 * Static lookups for a scene object type, each handed straight to StaticData: the type for an id,
 * and the buildings and troops that depend on this type at a given level.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Static;
using Buyable = Assets.Model.Base.Gameplay.Users.Buyable;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes
{
    public partial class SceneObjectType
    {
        public static SceneObjectType GetByStaticId(int id)
        {
            return StaticData.GetObjectType(id);
        }

        public IEnumerable<SceneObjectType> GetDependentBuildings(int level)
        {
            return StaticData.GetDependentBuildings(this, level);
        }

        public IEnumerable<SceneObjectType> GetDependentTroops(int level)
        {
            return StaticData.GetDependentTroops(this, level);
        }

        /// <summary>What buying this type costs and lacks for the user, from its buying object.</summary>
        public Buyable Buyable(UserReadContext user)
        {
            // The answer comes from the user's own buying data, not from the static tables.
            return user.Buying.GetBuyingObject(this).Buyable;
        }
    }
}
