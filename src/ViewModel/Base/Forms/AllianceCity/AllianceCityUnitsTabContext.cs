using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.AllianceCity
{
    /// <summary>
    /// Units tab of the alliance city: how many units are stationed in the city.
    /// </summary>
    public class AllianceCityUnitsTabContext : RefreshableContext
    {
        public readonly IntProperty UnitsCount = new IntProperty();
        public readonly BoolProperty HasUnits = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var units = user.Alliance.City.GetUnits();
            UnitsCount.Set(units.Count);
            HasUnits.Set(units.Count > 0);
        }
    }
}
