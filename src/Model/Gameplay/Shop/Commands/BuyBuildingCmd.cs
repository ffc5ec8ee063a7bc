/*
 * Buys a new building. The constructor makes a purchasable scene object of the given type in the
 * given slot. PreEdit runs the base building logic and then places it in the sector, and Undo runs
 * the base undo and then removes it.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Shop.Commands
{
    public class BuyBuildingCmd : BuildingCmd
    {
        public BuyBuildingCmd(SceneObjectType type, int slotId)
        {
            SceneObject sceneObject = SceneObjectFactory.MakeBuyingBuilding(type, slotId);
            Init("Buy", new Input { SceneObject = sceneObject });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);

            user.Sector.PlaceObject(input.SceneObject);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);

            user.Sector.RemoveSceneObject(input.SceneObject);
        }
    }
}
