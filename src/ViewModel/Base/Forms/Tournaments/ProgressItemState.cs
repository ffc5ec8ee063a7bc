namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Whether a threshold marker on the tournament progress bar has been reached.
    /// </summary>
    public enum ProgressItemState
    {
        None,
        Completed,
        Incomplete = None,
        Complete = Completed,
    }
}
