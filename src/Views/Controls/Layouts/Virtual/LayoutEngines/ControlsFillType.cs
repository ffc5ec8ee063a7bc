namespace Assets.Views.Controls.Layouts.Virtual.LayoutEngines
{
    /// <summary>
    /// Where a virtual layout puts its first item: at the top, later items below it, or at the
    /// bottom, later items above it.
    /// </summary>
    public enum ControlsFillType
    {
        TopToBottom,
        BottomToTop
    }
}
