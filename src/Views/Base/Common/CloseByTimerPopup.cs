using Assets.Model;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Base.Common
{
    /// <summary>
    /// A popup whose state carries a deadline (IDeadlineState); it closes itself once the server
    /// time reaches it. A state without a deadline keeps it open.
    /// </summary>
    public abstract class CloseByTimerPopup<TContext> : Popup<TContext>
        where TContext : IContext, new()
    {
        private IDeadlineState _state;

        internal override void OnOpened(object state)
        {
            _state = state as IDeadlineState;
        }

        protected void Update()
        {
            if (!IsOpened || _state == null || !_state.Deadline.HasValue)
                return;
            if (AppModel.ServerTime.UtcNow >= _state.Deadline.Value)
            {
                _state = null;
                RequestClose(true);
            }
        }
    }
}
