/*
 * Exposes the normalization time stored on the user's game data, read through an updatable
 * reference taken at construction, and holds the OnNormalized event.
 */
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Users
{
  public abstract class NormalizationWrapperReadOnly
  {
    protected readonly UserGameData GameData;

    public UserEvent OnNormalized = new UserEvent("OnNormalized");

    protected NormalizationWrapperReadOnly(User user)
    {
      GameData = user.GameData.MustBeUpdatable();
    }

    public System.DateTime Time
    {
      get { return GameData.NormalizationTime; }
    }
  }
}
