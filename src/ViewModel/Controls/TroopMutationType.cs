namespace Assets.ViewModel.Controls
{
    public enum TroopMutationType
    {
        None,
        Allowed,
        Forbidden
    }
}
