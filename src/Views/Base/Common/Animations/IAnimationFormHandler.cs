namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// A component told when a form's opening or closing animation starts and ends.
    /// </summary>
    public interface IAnimationFormHandler
    {
        void StartAnimation();
        void EndAnimation();
    }
}
