/*
 * UI layers valued 0 to 7 in declared order, from Ground to SyncView.
 */
namespace Assets.ViewModel.Common.Navigation
{
    public enum LayerId
    {
        Ground,
        Navigation,
        Forms,
        Notification,
        Popups,
        Alerts,
        ErrorAlerts,
        SyncView
    }
}
