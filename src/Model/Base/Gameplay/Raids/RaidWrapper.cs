/*
 * Subclasses RaidWrapperReadOnly without adding any members, only forwarding both constructor
 * arguments to its base.
 */
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Raids
{
  public class RaidWrapper : RaidWrapperReadOnly
  {
    public RaidWrapper(User user, UserWrapper userWrapper)
    : base(user, userWrapper) { }
  }
}
