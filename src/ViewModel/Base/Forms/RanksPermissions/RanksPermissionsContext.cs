namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
    /// <summary>
    /// The rank permissions form under the name its views use; the list form does the work.
    /// </summary>
    public class RanksPermissionsContext : RankPermissionsListContext
    {
    }
}
