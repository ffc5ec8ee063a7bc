namespace Assets.ViewModel.Common.Navigation
{
    public enum UserEditState
    {
        Unblocked, // Not UI-blocker
        ClickersBlocked, // Resource Clicker
        Blocked
    }
}
