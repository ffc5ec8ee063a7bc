/*
 * Ties the generic map items controller to unit views and their contexts; everything it does comes
 * from GlobalMapItemsController.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Units
{
    public class GlobalMapUnitsController : GlobalMapItemsController<GlobalMapUnitView, GlobalMapUnitContext>
    {
    }
}
