/*
 * Gives the abstract read-only base a concrete type that can be created; it adds no members and
 * only forwards the user to the base constructor.
 */
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Users;


namespace Assets.Model.Base.Gameplay.Users
{
  public class ConstructionWrapper : ConstructionWrapperReadOnly
  {
    public ConstructionWrapper(User user)
      : base(user)
    { }
  }
}
