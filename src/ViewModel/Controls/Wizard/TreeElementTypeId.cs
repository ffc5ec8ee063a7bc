namespace Assets.ViewModel.Controls.Wizard
{
    /// <summary>
    /// Type ids of skill tree elements that the guides point at. The number is this build's
    /// choice: no copy holds it.
    /// </summary>
    public static class TreeElementTypeId
    {
        public const int Ability = 9001;
    }
}
