namespace Assets.ViewModel.Controls
{
    public enum TroopsOwnerType
    {
        Own,
        Foreigh
    }
}
