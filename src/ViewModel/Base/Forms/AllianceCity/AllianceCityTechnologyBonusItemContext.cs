using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    /// <summary>
    /// One technology of the alliance city, set from its type id: its name, description and the
    /// level the city has researched (0 when not researched yet).
    /// </summary>
    public class AllianceCityTechnologyBonusItemContext : SimpleContext, ISettableContext2<int>
    {
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty InProgress = new BoolProperty();

        public void Set(UserReadContext user, int typeId)
        {
            TypeId.Set(typeId);
            var technology = user.Alliance.City.Technology[typeId];
            if (technology == null || technology.Type == null)
                return;
            Name.Set(technology.Type.Name);
            Description.Set(technology.Type.Description);
            Level.Set(technology.Level);
            InProgress.Set(technology.InProgress);
        }
    }
}
