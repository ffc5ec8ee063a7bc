/*
 * Keeps process-wide caches that hand out one Buyable per scene object, one Constructable per
 * construction info and one AllianceObjBuyable per alliance city technology. Each is created on
 * first request, so later callers share the same state and events. The caches are static, so every
 * wrapper instance sees the same entries, and nothing here removes them. CheckLocalStorage tells
 * whether a scene object's next level costs resources.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Users;


using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
namespace Assets.Model.Base.Gameplay.Users
{
  public abstract class ConstructionWrapperReadOnly
  {
    /// <summary>
    /// Entries are added on first lookup and are not removed by any method in this class.
    /// </summary>
    protected static readonly Dictionary<SceneObject, Buyable> Buyables = new Dictionary<SceneObject, Buyable>();
    protected static readonly Dictionary<ConstructionObjInfo, Constructable> Constructables = new Dictionary<ConstructionObjInfo, Constructable>();
    protected static readonly Dictionary<AllianceCityTechnology, AllianceObjBuyable> AllianceTechBuyables = new Dictionary<AllianceCityTechnology, AllianceObjBuyable>();

    public UserEvent ResourceMiningBoostsChanged = new UserEvent("ConstructionWrapper.ResourceMiningBoostsChanged");

    protected ConstructionWrapperReadOnly(User user)
    {
      UpdatableUtils.MustBeUpdatable<SceneObject>(null);
    }

    public static Buyable GetBuyable(SceneObject so)
    {
      Buyable b;
      // A null key makes TryGetValue throw ArgumentNullException, so callers must pass a real
      // object.
      if(!Buyables.TryGetValue(so, out b))
        Buyables.Add(so, b = new Buyable());
      return b;
    }

    public static Constructable GetConstructable(ConstructionObjInfo info)
    {
      Constructable c;
      if(!Constructables.TryGetValue(info, out c))
        Constructables.Add(info, c = new Constructable());
      return c;
    }

    public static AllianceObjBuyable GetBuyable(AllianceCityTechnology tech)
    {
      AllianceObjBuyable b;
      if(!AllianceTechBuyables.TryGetValue(tech, out b))
        AllianceTechBuyables.Add(tech, b = new AllianceObjBuyable());

      return b;
    }

    public bool CheckLocalStorage(SceneObject so)
    {
      // Bails out for objects without building info, with a negative next level (a NextLevel of -1
      // fails here), or whose type is not a resource building, so the level lookup below only runs
      // on valid input.
      if(so.BuildingInfo == null || so.NextLevel < 0 || !so.Type.BuildingInfo.IsResource)
        return false;

      Resources resources = so.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(so.NextLevel).Resources;
      // True only when the next level's info lists resources and that set is not empty.
      return resources != null && !resources.IsEmpty();
    }
  }
}
