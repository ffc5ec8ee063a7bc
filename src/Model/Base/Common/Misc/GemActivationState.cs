namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// Whether a gem can be activated now or its building must be upgraded first.
    /// </summary>
    public enum GemActivationState
    {
        ActivationIsAllowed,
        NeedBuildingUpgrade
    }
}
