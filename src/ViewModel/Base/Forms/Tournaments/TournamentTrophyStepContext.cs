using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// One step of a tournament reward: what it adds and how far the player has come towards it.
    /// </summary>
    public class TournamentTrophyStepContext : SimpleContext, ISettableContext2<TournamentTrophyStepContext.Params>
    {
        public class Params
        {
            public UserPrize Bonuses;
            public int CollectedPoints;
            public int RequiredPoints;
            public double BonusScaleCoef;
            public bool IsCurrentStep;
        }

        public readonly Collection<TrophyItemRegularContext> Trophies = new Collection<TrophyItemRegularContext>();
        public readonly StringProperty Points = new StringProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly BoolProperty IsCurrentStep = new BoolProperty();
        public readonly BoolProperty IsCompleted = new BoolProperty();

        public void Set(UserReadContext user, Params data)
        {
            Trophies.Set(user, TrophiesHelper.GetTrophyItemContexts(user, data.Bonuses, new TrophiesHelper.MakerParams { ValueFormatRequired = true }));
            var completed = data.CollectedPoints >= data.RequiredPoints;
            // Points of a step are counted from the step before it; past the end they stop at the
            // step's own span.
            var collected = completed ? data.RequiredPoints : data.CollectedPoints < 0 ? 0 : data.CollectedPoints;
            Points.Set(string.Format("{0}/{1}", collected, data.RequiredPoints));
            Progress.Set(data.RequiredPoints > 0 ? (float)collected / data.RequiredPoints : 1f);
            BonusScaleCoef.Set(data.BonusScaleCoef);
            IsCurrentStep.Set(data.IsCurrentStep);
            IsCompleted.Set(completed);
        }
    }
}
