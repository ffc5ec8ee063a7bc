/*
 * Virality form tabs valued 0 to 3; BuildingInfo is the default.
 */
namespace Assets.ViewModel.Forms.Virality
{
    public enum Tab
    {
        BuildingInfo,
        ViralityInfo,
        InvitedFriends,
        Gifts
    }
}
