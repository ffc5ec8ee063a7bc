/*
 * Queueable user-edit command that can execute, undo and cancel, and reports whether it blocks the
 * UI.
 */
using Assets.ViewModel.Common.Navigation;

namespace Assets.Model.Network.GameServer
{
    public interface IUserEditCmdQueueable
    {
        bool IsUiBlocker { get; }
        
        void ExecuteImpl();

        void UndoImpl();

        void CancelImpl();
    }
}
