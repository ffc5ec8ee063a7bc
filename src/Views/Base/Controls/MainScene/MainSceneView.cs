/*
 * Root view of the main scene. On Awake it takes the main-scene context and registers it with
 * AppViewModel.MainScene. It then opens either the sector or the map as the starting view, and
 * resets MainScene when it is destroyed. It also holds a static registry of module references that
 * other code can reach.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Common;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.MainScene
{
	/// <summary>
	/// Holds references to the main-scene modules. Because the single instance lives in a static
	/// field, it outlives any one scene view.
	/// </summary>
	public class MainSceneModulesManager
	{
		public GlobalMapNavigationView MapNavigation;
		public GlobalMapView Map;
		public ISectorManager Sector;
		public ActionPanelNotificationView ActionPanelNotifications;
	}
	
	public class MainSceneView : BaseView
	{
		public enum DefaultViews
		{
			Sector,
			Map
		}
		
		public static readonly MainSceneModulesManager Modules = new MainSceneModulesManager();
		public DefaultViews DefaultView = DefaultViews.Sector; // Sets in editor as default
        public MainSceneContext Context { get; private set; }
			
		/// <summary>
		/// The context is registered before OpenMap or OpenSector runs, so those calls work against
		/// this scene's context. base.Awake then runs last, once the view is open.
		/// </summary>
		protected sealed override void Awake()
		{
			var context = GetContext();
			Context = context;
			// The typed property and the base class's Context must hold the same object.
			base.Context = context;

			AppViewModel.MainScene.SetMainSceneContext( Context );

			switch( DefaultView )
			{
				case DefaultViews.Map:
					AppViewModel.MainScene.OpenMap();
					break;
				
				case DefaultViews.Sector:
					AppViewModel.MainScene.OpenSector();
					break;
			}

			base.Awake();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// MainScene is reset only after the base teardown has finished.
			AppViewModel.MainScene.Reset();
		}

		public IEnumerable<PopupType> GetDoNotClosePopups()
		{
			// Any value other than false keeps the session chest popup from being closed.
			if( Context.SessionChestAvailableReward != false )
				yield return PopupType.SessionChestLoyaltyPopup;
		}

		
		/// <summary>
		/// Subclasses can override this to supply a different context. By default it reuses the one
		/// already held by AppViewModel.MainScene.
		/// </summary>
		protected virtual MainSceneContext GetContext()
		{
			return AppViewModel.MainScene.Context;
		}
	}
}
