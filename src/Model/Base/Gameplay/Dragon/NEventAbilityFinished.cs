using System;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.Dragon
{
    /// <summary>
    /// A dragon ability's improvement finishing, like a skill's: the level goes up and the
    /// construction window is cleared.
    /// </summary>
    public class NEventAbilityFinished : NEvent
    {
        private readonly Ability _ability;

        public NEventAbilityFinished(Ability ability, DateTime time) : base(time)
        {
            _ability = ability;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            _ability.ConstructionInfo.Level++;
            _ability.ConstructionInfo.ConstructionStartTime = null;
            _ability.ConstructionInfo.ConstructionFinishTime = null;
            user.Dragon.OnChanged.Enqueue();
        }
    }
}
