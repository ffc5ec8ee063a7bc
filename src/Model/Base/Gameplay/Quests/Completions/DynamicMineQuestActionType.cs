namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    /// <summary>
    /// What a dynamic mine quest asks for.
    /// </summary>
    public enum DynamicMineQuestActionType
    {
        CaptureAndCollect = 1,
        CaptureAndDefend = 2,
        FightOff = 3
    }
}
