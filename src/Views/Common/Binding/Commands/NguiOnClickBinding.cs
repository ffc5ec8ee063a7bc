namespace Assets.Views.Common.Binding.Commands
{
    /// <summary>
    /// Calls the bound command when the object is clicked (NGUI's OnClick message) or when Click is
    /// called.
    /// </summary>
    public class NguiOnClickBinding : NguiCommandBinding, IUIClick
    {
        protected void OnClick()
        {
            InvokeCommand();
        }

        public void Click()
        {
            InvokeCommand();
        }
    }
}
