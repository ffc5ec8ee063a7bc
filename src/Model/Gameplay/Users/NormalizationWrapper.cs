/*
 * Adds a setter for the normalization time to the read-only view; the setter writes straight to
 * the user's game data.
 */
namespace Assets.Model.Gameplay.Users
{
  public class NormalizationWrapper : NormalizationWrapperReadOnly
  {
    public NormalizationWrapper(User user) : base(user)
    {
    }

    public new System.DateTime Time
    {
      get { return GameData.NormalizationTime; }
      set { GameData.NormalizationTime = value; }
    }
  }
}
