namespace Assets.ViewModel.Controls
{
    public enum TroopsUsageType
    {
        Info,
        Selectable,
        /// <summary>
        /// Support-group troops are kept even with zero input.
        /// </summary>
        Standart,
        ShowOnly = Info,
        TroopsInfo = Info,
        Sending = Selectable,
        Any = Standart
    }
}
