/*
 * Groups the events raised for one construction object's info when its level or type changes or
 * its construction starts or finishes; instances are cached per info.
 */
using Assets.Model.Common.Events;


namespace Assets.Model.Base.Gameplay.Users
{
  public class Constructable
  {
    public UserEvent OnLevelChanged = new UserEvent("Constructable.OnLevelChanged");
    public UserEvent OnConstructionStarted = new UserEvent("Constructable.OnConstructionStarted");
    public UserEvent OnConstructionFinished = new UserEvent("Constructable.OnConstructionFinished");
    public UserEvent OnTypeChanged = new UserEvent("Constructable.OnTypeChanged");
  }
}
