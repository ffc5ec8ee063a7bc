/*
 * Base views that tie Unity's enable and disable events to switching the data context on and off,
 * and log each lifecycle step. On enable they also refresh the shared AppViewModel queue before
 * the OnEnabled hook runs. The generic form builds a fresh TContext in its sealed Awake before
 * logging.
 */
#pragma warning disable 1591

namespace Assets.Views.Common
{
	using System.Reflection;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel;
	using Assets.Model.Common.Logging;
	using Assets.Views.Common.Binding.Core;
	using Assets.Dependencies.Logging;

	public abstract class BaseView : NguiDataContext
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected BaseView()
		{
		}

		protected virtual void OnEnabled()
		{
		}

		protected virtual void OnDisabled()
		{
		}

		protected virtual void Awake()
		{
			Log.Info(GetType().Name + " - Initialized");
		}

		private void OnEnable()
		{
			EnableContext();

			AppViewModel.RefreshQueue.Refresh();

			OnEnabled();

			Log.Info(GetType().Name + " - Enabled");
		}

		private void OnDisable()
		{
			DisableContext();

			OnDisabled();

			Log.Info(GetType().Name + " - Disabled");
		}

		protected virtual void OnDestroy()
		{
			Log.Info(GetType().Name + " - Destroyed");
		}
	}

	public abstract class BaseView<TContext> : BaseView
		where TContext : IContext, new()
	{
		protected BaseView()
		{
		}

		public new TContext Context
		{
			get { return (TContext) base.Context; }
		}

		protected sealed override void Awake()
		{
			// Unity runs Awake before OnEnable, so the context exists before EnableContext uses
			// it.
			base.Context = new TContext();

			base.Awake();
		}
	}
}
