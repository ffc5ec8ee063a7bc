namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Where a threshold marker stands on the tournament progress bar.
    /// </summary>
    public enum ProgressItemPositionType
    {
        First,
        Middle,
        Last,
    }
}
