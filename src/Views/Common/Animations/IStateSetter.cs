namespace Assets.Views.Common.Animations
{
    /// <summary>
    /// A component that shows one of its states, chosen by number.
    /// </summary>
    public interface IStateSetter
    {
        void SetState(int state);
    }
}
