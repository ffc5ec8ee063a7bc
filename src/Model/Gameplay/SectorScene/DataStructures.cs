/*
 * Sector scene data: a clicked building record with its collected resources, and the scene's
 * object list, which is merged from server data and hashed per object.
 */
namespace Assets.Model.Gameplay.SectorScene
{
  using System.Collections.Generic;
  using Assets.Model.Gameplay.Common;
  using Assets.Model.Gameplay.Common.SceneObjects;
  using Assets.Serialization;

  public class ClickedBuildingInfo
  {
    [Json("c")]
    public long? ClickId;

    [Json("i")]
    public long BuildingId;

    [Json("r")]
    public Resources CollectedResources;

    [JsonSkip]
    public SceneObject Building;
  }

  public class Scene : IUpdatable<Scene>
  {
    [Json("o")]
    public List<SceneObject> SceneObjects;

    public void Update(UserEditContext user, Scene other)
    {
      // Objects match by Id, or a local object with Id -1 matches an incoming one of the same type
      // in the same slot. Added and removed objects are reported to the user's Sector.
      UpdatableUtils.Update(user, ref SceneObjects, other.SceneObjects, 
        (t, o) => (t.Id == o.Id) || 
          (t.Id == -1 && t.TypeId == o.TypeId && t.GraphicsInfo.SlotId == o.GraphicsInfo.SlotId),
          (u, o) => { u.Sector.OnObjectAdded(o); }, 
          (u, o) => { u.Sector.OnObjectRemoved(o); });
    }

    public int CalcHash()
    {
      return UpdatableUtils.CalcHash(SceneObjects, o => o.CalcHash());
    }
  }
}
