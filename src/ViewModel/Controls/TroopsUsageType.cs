namespace Assets.ViewModel.Controls
{
    public enum TroopsUsageType
    {
        Info,
        Selectable,
        Standart,
        ShowOnly
    }
}
