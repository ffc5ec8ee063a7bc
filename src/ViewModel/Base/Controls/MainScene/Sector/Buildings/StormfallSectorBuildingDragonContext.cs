/*
 * Adds dragon state to the upgradeable sector building view. Subscribing also listens to the
 * user's dragon changes. Each details update sets two bound flags: whether the dragon is active,
 * and whether it has any hits. Clicking the clicker opens the dragon info form on its battle tab.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Stormfall.Forms.Dragon;
using Assets.ViewModel.Controls.MainScene.Sector.Buildings;
using Assets.ViewModel.Base.Forms.Dragon;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
   public class StormfallSectorBuildingDragonContext : SectorBuildingUpgradeableContext
   {
      public readonly BoolProperty IsDragonActive = new BoolProperty();
      public readonly BoolProperty ClickerVisibility = new BoolProperty();

      protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
      {
         base.SubscribeBuilding(user, so);
         // Listens to dragon changes as well as the building's own, so the two dragon flags follow
         // the dragon's state.
         Subscriber.Enable(user.Dragon.OnChanged);
      }

      protected override void UpdateDetails(UserReadContext user, SceneObject so)
      {
         base.UpdateDetails(user, so);

         IsDragonActive.Set(user.Dragon.IsActive());
         // Shown only while HitsCount is above zero.
         ClickerVisibility.Set(user.Dragon.HitsCount > 0);
      }

      public void OnClickClicker()
      {
         AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.Battle));
      }
   }
}
