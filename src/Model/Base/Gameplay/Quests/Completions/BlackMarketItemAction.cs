namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    /// <summary>
    /// What a quest asks the user to do with a black market item, as numbered by the server.
    /// </summary>
    public enum BlackMarketItemAction
    {
    }
}
