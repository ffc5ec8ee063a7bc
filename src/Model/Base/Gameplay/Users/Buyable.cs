/*
 * Holds one scene object's purchase state: the status for normal and for instant buying, the
 * missing resources, construction blocks and objects, and an event raised on change.
 * ConstructionWrapperReadOnly.GetBuyable caches one instance per scene object.
 */
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;


namespace Assets.Model.Base.Gameplay.Users
{
  public class Buyable
  {
    public BuyableStatus Status;
    public BuyableStatus StatusForInstantBuying;
    public Resources MissingResourceForInstantBuying;
    public Resources MissingResources;
    public int MissingConstructionBlocks;
    public ICollection<RequiredObject> MissingObjects;

    public UserEvent OnChanged = new UserEvent("Buyable.OnChanged");

    public bool IsLocked
    {
      get
      {
        // Any status outside these three counts as locked; for example, NotEnoughResources reports
        // false, so such an object is shown as buyable once resources arrive.
        return Status != BuyableStatus.CanBeBought &&
               Status != BuyableStatus.NotEnoughResources &&
               Status != BuyableStatus.ObjectsOfSameGroupInProgress;
      }
    }
  }
}
