namespace Assets.ViewModel.Base.Forms.ScientificCenter
{
    /// <summary>
    /// Localization keys of the research tree cells (the same keys the plain tree cell uses).
    /// </summary>
    public static class Texts
    {
        public static class Forms
        {
            public static class TechInfo
            {
                public const string Level = "forms-techInfo-level";
                public const string DrawingsCount = "forms-techInfo-drawingsCount";
            }
        }
    }
}
