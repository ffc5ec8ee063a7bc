/*
 * Runs bound commands when a PressHandler reports a click or a long press. Handler events are
 * hooked in OnAwake and unhooked in OnDestroyed, while the commands are resolved from ClickPath
 * and LongPressPath in Bind and cleared in Unbind. Events that arrive while unbound therefore do
 * nothing.
 */
using System;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/On Long Press Binding")]
    public class OnLongPressBinding : NguiBaseBinding
    {
        public PressHandler LongPressHandler;
        public BindingPath ClickPath;
        public BindingPath LongPressPath;

        protected Delegate PressCommand;
        protected Delegate ClickCommand;

        #region Overrides of BraredexBaseBehaviourBinding

        protected override void RegisterPaths()
        {
            RegisterPath(ref ClickPath);
            RegisterPath(ref LongPressPath);
        }

        protected override void OnAwake()
        {
            // Without a handler nothing is subscribed, so neither command can run; subclasses such
            // as OnDragBinding check the handler again after this returns.
            if (!LongPressHandler)
            {
                return;
            }

            LongPressHandler.LongPressed += DoLongPressAction;
            LongPressHandler.Clicked += DoClickAction;
        }

        protected override void OnDestroyed()
        {
            if (LongPressHandler != null)
            {
                LongPressHandler.LongPressed -= DoLongPressAction;
                LongPressHandler.Clicked -= DoClickAction;
            }
        }

        #endregion
        
        protected override void Bind()
        {
            // An empty path leaves the command null, and the matching action method then does
            // nothing.
            if (!ClickPath.Empty)
            {
                ClickCommand = FindCommand(ClickPath);
            }

            if (!LongPressPath.Empty)
            {
                PressCommand = FindCommand(LongPressPath);
            }
        }

        protected override void Unbind()
        {
            ClickCommand = null;
            PressCommand = null;
        }

        public void DoLongPressAction()
        {
            if (PressCommand != null)
            {
                // DynamicInvoke is called with no arguments, so the command found at the path must
                // take no parameters.
                PressCommand.DynamicInvoke();
            }
        }

        public void DoClickAction()
        {
            if (ClickCommand != null)
            {
                ClickCommand.DynamicInvoke();
            }
        }
    }
}
