using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;


namespace Assets.Model.Base.Gameplay.Users
{
  /// <summary>
  /// Adds nothing beyond the read-only base; construction passes the user through.
  /// </summary>
  public class ConstructionWrapper : ConstructionWrapperReadOnly
  {
    public ConstructionWrapper(User user)
      : base(user)
    { }
  }
}
