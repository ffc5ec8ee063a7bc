/*
 * Form context for daily loyalty control whose constructor, Initialize and Refresh are all empty,
 * so it holds no properties and reads nothing from the user context.
 */
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Forms.DailyLoyalty
{
  public class DailyLoyaltyControlContext : FormContext<DailyLoyaltyControlContext>
  {

    public DailyLoyaltyControlContext()
    {
      
    }

    protected override void Initialize(UserReadContext user)
    {
    }

    protected override void Refresh(UserReadContext user)
    {
      
    }
  }
}
