/*
 * Base for a rating request for one period. A successful RatingOutput is handed to
 * AppModel.Ratings.Update with the period fixed at construction; Input carries the period and a
 * row count.
 */
namespace Assets.Model.Gameplay.Ratings
{
  using Assets.Model.Network.GameServer;
  using Assets.Serialization;

  public abstract class RatingCmd : GameCmd<RatingCmd.Input, RatingOutput>
  {
    protected readonly RatingPeriod Period;

    protected RatingCmd(RatingPeriod period)
    {
      Period = period;
    }

    protected override void OnOk(RatingOutput result)
    {
      AppModel.Ratings.Update(Period, result);
    }

    public class Input
    {
      [Json("p")]
      public RatingPeriod RatingPeriod;

      [Json("c")]
      public int Count;
    }
  }
}
