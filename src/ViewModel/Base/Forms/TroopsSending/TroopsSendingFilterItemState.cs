namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// Whether a troop kind filter of the sending form has its troops selected.
    /// </summary>
    public enum TroopsSendingFilterItemState
    {
        OffState,
        OnState
    }
}
