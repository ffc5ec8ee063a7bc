/*
 * Buys a building. The constructor makes a new scene object of the given type for a slot and puts
 * it in the input. PreEdit places that object in the sector after the base step, and Undo removes
 * it after the base undo.
 */
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyBuildingCmd : BuildingCmd
    {
        public BuyBuildingCmd(SceneObjectType type, int slotId, bool instantBuy = false)
        {
            SceneObject sceneObject = SceneObjectFactory.MakeBuyingBuilding(type, slotId);
            Init("Buy", new Input { SceneObject = sceneObject, BuyInstantly = instantBuy });
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);

            user.Sector.PlaceObject(input.SceneObject);

        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);

            user.Sector.RemoveSceneObject(input.SceneObject);

            return false;
        }
    }
}
