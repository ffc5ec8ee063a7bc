namespace Assets.Views.Common.Utils
{
    /// <summary>
    /// The point in a component's life at which it acts, for int fields marked EnumForInteger.
    /// </summary>
    public enum LifecycleSteps
    {
        Awake,
        Start,
        OnEnable
    }
}
