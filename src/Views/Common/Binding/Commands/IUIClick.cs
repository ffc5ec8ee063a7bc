namespace Assets.Views.Common.Binding.Commands
{
    /// <summary>
    /// Something on the interface that can be clicked from code as if the user had clicked it.
    /// </summary>
    public interface IUIClick
    {
        void Click();
    }
}
