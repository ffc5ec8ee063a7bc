namespace Assets.Views.Common.Binding.Utils
{
    /// <summary>
    /// A binding that shows or hides a part of the interface; list items ask the nearest one above
    /// them whether they are visible.
    /// </summary>
    public interface IVisibilityBinding
    {
        bool Visible { get; }

        void InvalidateParent();
    }
}
