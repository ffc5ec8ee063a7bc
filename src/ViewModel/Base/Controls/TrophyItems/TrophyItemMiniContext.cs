namespace Assets.ViewModel.Base.Controls.TrophyItems
{
    /// <summary>
    /// The small reward item of quest lists and notices; it shows the same data as the regular one.
    /// </summary>
    public class TrophyItemMiniContext : TrophyItemRegularContext
    {
    }
}
