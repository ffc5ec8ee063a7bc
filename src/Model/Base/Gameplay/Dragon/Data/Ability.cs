using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary> Dragon Ability data class. </summary>
    public class Ability : IUpdatable<Ability>
    {
        /// <summary> The ability type ID. </summary>
        [Json("t")]
        public int TypeId;

        /// <summary> Information about ability improvement. </summary>
        [Json("c")]
        public ConstructionObjInfo ConstructionInfo;

        [JsonSkip]
        private AbilityType _type;

        /// <summary> Gets the type of the ability. </summary>
        [JsonSkip]
        public AbilityType AbilityType
        {
            // The type is looked up once and cached; it is not looked up again if TypeId changes
            // later.
            get { return _type ?? (_type = StaticData.Current.DragonAbilitiesData.GetAbilityType(TypeId)); }
        }

        public void Update(UserEditContext user, Ability other)
        {
            // Only a level change sends the extra change notice; a timer-only change does not.
            var needUpdate = ConstructionInfo.Level != other.ConstructionInfo.Level;
            if (needUpdate)
            {
                user.Dragon.OnChanged.Enqueue();
            }

            TypeId = other.TypeId;
            UpdatableUtils.Update(user, ref ConstructionInfo, other.ConstructionInfo);
        }

        public int CalcHash()
        {
            // Mixes the type ID with the construction hash so two abilities at the same level with
            // different types differ.
            return TypeId * 397 ^ ConstructionInfo.CalcHash();
        }
    }
}
