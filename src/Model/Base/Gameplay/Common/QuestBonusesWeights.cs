namespace Assets.Model.Base.Gameplay.Common
{
    /// <summary>
    /// Weights of a prize's bonuses as static data sends them; a prize only carries them along
    /// when it is copied.
    /// </summary>
    public class QuestBonusesWeights
    {
    }
}
