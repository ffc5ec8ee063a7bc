/*
 * Shows how many attack, recon and caravan squads are on the move against the limit for each. The
 * three texts are rebuilt on every refresh, and a change to any unit's state triggers one. Each
 * limit comes from the user's technologies, and each count comes from the units model.
 */
using Assets.Model;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Gameplay = Assets.Model.Gameplay;

namespace Assets.ViewModel.Controls.MainScene.Map
{
    public class GlobalMapSquadAmountContext : RefreshableContext
    {
        public readonly StringProperty AttackStringPropertyAmount = new StringProperty();
        public readonly StringProperty IntelligenceSquadAmount = new StringProperty();
        public readonly StringProperty TradingSquadAmount = new StringProperty();

        protected override void Subscribe(Gameplay.UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitStateChanged);
        }

        protected override void Refresh(Gameplay.UserReadContext user)
        {
            // One limit object supplies all three maxima for this refresh.
            MovingUnitCount movingUnitCountLimit = user.Technologies.GetMovingUnitCountLimit();
            // Two moving attacks with a limit of 5 show "2/5"; the other two counters use the same
            // format.
            AttackStringPropertyAmount.Set(string.Format(@"{0}/{1}",
                                                         user.Units.GetMovingAttacksCount(),
                                                         movingUnitCountLimit.AttackCount));
            IntelligenceSquadAmount.Set(string.Format(@"{0}/{1}",
                                                      user.Units.GetMovingReconCount(),
                                                      movingUnitCountLimit.ReconCount));
            TradingSquadAmount.Set(string.Format(@"{0}/{1}",
                                                 user.Units.GetMovingCaravansCount(),
                                                 movingUnitCountLimit.CaravansCount));
        }
    }
}
