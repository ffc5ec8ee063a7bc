using Assets.Model.Common;
using Assets.Model.Common.Events;
using Assets.ViewModel.Common.Contextes;

namespace Assets.ViewModel.Common
{
	/// <summary>
	/// Loading screen context: while enabled, each loading stage the model reports is handed to
	/// HandleStatus on the main thread.
	/// </summary>
	public abstract class BaseLoadingContext : SimpleContext
	{
		private const string Tag = "BaseLoadingContext.HandleStatus";

		public virtual void Init()
		{
		}

		protected abstract void HandleStatus(GlobalEventGameLoadingProgress e);

		protected override void OnEnabled()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameLoadingProgress>(Tag, HandleStatus);
		}

		protected override void OnDisabled()
		{
			StaticEvent.Unsubscribe<GlobalEventGameLoadingProgress>(HandleStatus);
		}
	}
}
