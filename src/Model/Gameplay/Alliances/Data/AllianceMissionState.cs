namespace Assets.Model.Gameplay.Alliances.Data
{
    // The numbers are this build's choice; no copy holds them.
    public enum AllianceMissionState
    {
        InProgress = 1,
        Completed = 2
    }
}
