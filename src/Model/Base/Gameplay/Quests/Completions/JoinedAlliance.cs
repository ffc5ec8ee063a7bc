/*
 * Whether an alliance was joined, and if so, before or after the tournaments' middle.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public enum JoinedAlliance
    {
        None,
        BeforeTournamentsMiddle,
        AfterTournamentsMiddle
    }
}
