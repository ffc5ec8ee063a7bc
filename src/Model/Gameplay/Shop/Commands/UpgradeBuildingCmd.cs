/*
 * Sends an existing building for its next upgrade as a "Buy" request; the checks and state changes
 * come from the BuildingCmd base.
 */
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class UpgradeBuildingCmd :
        BuildingCmd
    {
        public UpgradeBuildingCmd(UserRef<SceneObject> sceneObjectRef)
        {
            // The object is resolved under a read context, which is disposed after Init captures
            // it.
            using (var reader = AppModel.ReadUser())
            {
                Init("Buy", new Input
                {
                    SceneObject = sceneObjectRef.Get(reader),
                });
            }
        }
    }

}
