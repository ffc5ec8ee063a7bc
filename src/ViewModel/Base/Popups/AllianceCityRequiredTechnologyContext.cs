using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    /// <summary>
    /// One city technology that is still required: its name and level. The last row is flagged so
    /// the view can draw it without a separator.
    /// </summary>
    public class AllianceCityRequiredTechnologyContext : SimpleContext, ISettableContext<AllianceCityRequiredTechnologyContext.State>
    {
        public class State
        {
            public int TechTypeId;
            public int Level;
            public bool IsLast;
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsLast = new BoolProperty();

        public void Set(State value)
        {
            var type = StaticData.Current.AllianceCityData.GetTechnologyType(value.TechTypeId);
            Name.Set(type != null && type.Name != null ? type.Name.Value : string.Empty);
            Level.Set(value.Level);
            IsLast.Set(value.IsLast);
        }
    }
}
