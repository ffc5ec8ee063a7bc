using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    /// <summary>
    /// One city technology, at the level that another technology needs; the last row of the list
    /// is flagged.
    /// </summary>
    public class AllianceCityRequiredTechnologyContext : SimpleContext, ISettableContext<AllianceCityRequiredTechnologyContext.State>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsLast = new BoolProperty();

        public void Set(State state)
        {
            var type = StaticData.Current.AllianceCityData.GetTechnologyType(state.TechTypeId);
            Name.Set(type == null ? string.Empty : (string)type.Name);
            Level.Set(state.Level);
            IsLast.Set(state.IsLast);
        }

        public class State
        {
            public int TechTypeId;
            public int Level;
            public bool IsLast;
        }
    }
}
