namespace Assets.Model.Base.Gameplay.ABTesting
{
    /// <summary>
    /// Test group of the intro A/B test; Default keeps the usual intro.
    /// </summary>
    public enum ABIntroTestingGroup
    {
        Default
    }
}
