namespace Assets.ViewModel.Controls
{
    public enum TroopMutationType
    {
        None,
        Allowed,
        Forbidden,
        // The converter reaches the level the troop group needs for mutation, or not.
        Available,
        Unavailable
    }
}
