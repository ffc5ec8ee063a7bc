using System;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;

namespace Assets.Views.Common.Binding.Commands
{
    /// <summary>
    /// Binds Path to a context method; InvokeCommand calls it. Nothing happens while the path does
    /// not resolve.
    /// </summary>
    public class NguiCommandBinding : NguiBinding
    {
        private Delegate _command;

        protected override void Bind()
        {
            _command = FindCommand(Path);
        }

        protected override void Unbind()
        {
            _command = null;
        }

        public void InvokeCommand()
        {
            var command = _command as Command;
            if (command != null)
                command();
        }
    }
}
