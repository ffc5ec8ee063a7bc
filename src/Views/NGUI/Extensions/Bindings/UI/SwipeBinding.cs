/*
 * Runs the binding's command on every swipe reported by a SwipeHandler, taking the assigned
 * handler or else one on the same GameObject.
 */
using CommandBinding = Assets.Views.Common.Binding.Commands.NguiCommandBinding;
using Assets.Views.NGUI.Extensions.Swipe;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public class SwipeBinding : CommandBinding
    {
        public SwipeHandler SwipeHandler;

        protected override void OnStart()
        {
            if (!SwipeHandler)
            {
                SwipeHandler = GetComponent<SwipeHandler>();
            }

            // With no handler found, nothing is subscribed and the command never fires.
            if (SwipeHandler)
            {
                SwipeHandler.Swiped += InvokeCommand;
            }
        }
    }
}
