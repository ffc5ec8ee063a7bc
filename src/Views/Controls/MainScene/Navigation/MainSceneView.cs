/*
 * Root view of the main scene. On awake it registers its context with the main scene view model
 * and opens the map or the sector, as set in DefaultView. One frame after start it initialises the
 * wizard and news managers. Each frame it handles the back key: close what is open first,
 * otherwise step back from towers mode to the map, from the map to the sector, and from the sector
 * ask whether to quit. Destroying it resets the main scene view model.
 */
using System.Collections;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.Views.Controls.MainScene.Sector;
using JetBrains.Annotations;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;
using Assets.ViewModel;

namespace Assets.Views.Controls.MainScene.Navigation
{
	/// <summary>
	/// Вьюшка игровой сцены (приложения). 
	/// На сцене находятся два модуля : 
	/// 1. глобальная карта
	/// 2. модуль сектора
	/// </summary>

	public class MainSceneView : BaseView
	{
		public DefaultViews DefaultView;

		/// <summary>
		/// Static, so it outlives any one instance; modules register and clear themselves here.
		/// </summary>
		public static readonly MainSceneModulesManager Modules = new MainSceneModulesManager();

		/// <summary>
		/// Returns null while no navigation module is registered; the other two accessors do the
		/// same.
		/// </summary>
		public static GlobalMapRulerController RulersVertical
		{
			get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersVertical; }
		}

		public static GlobalMapRulerController RulersHorizontal
		{
			get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.RulersHorizontal; }
		}

		public static GlobalMapGoHomeButton GoHomeButton
		{
			get { return Modules.MapNavigation == null ? null : Modules.MapNavigation.GoHomeButton; }
		}

		/// <summary>
		/// The context is registered before the default module opens, and both happen before
		/// base.Awake; subclasses change the context only through GetContext.
		/// </summary>
		protected sealed override void Awake()
		{
			var context = GetContext();
			Context = context;
			AppViewModel.MainScene.SetMainSceneContext(context);

			switch (DefaultView)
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
			AppViewModel.MainScene.Reset();
		}

		protected virtual MainSceneContext GetContext()
		{
			return AppViewModel.MainScene.Context;
		}

		[UsedImplicitly]
		protected IEnumerator Start()
		{	
			// Waits one frame before initialising the wizard and news managers.
			yield return null;

			AppViewModel.MainScene.Context.Wizard.Init();
			AppViewModel.MainScene.Context.NewsManager.Init();
		}

		[UsedImplicitly]
		protected void Update()
		{
			// Escape is also what Unity reports for the Android back button.
			if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
			{
				return;
			}

			// A waiting view swallows the key, and an open popup is closed before anything else is
			// tried.
			if (AppViewModel.MainScene.Context.WaitingViewActive || AppViewModel.CloseOpenedPopupOnBackClick())
			{
				return;
			}

			if (AppViewModel.Forms.FormsChainOpened.Value)
			{
				AppViewModel.Forms.OpenPrevious();
				return;
			}

			// In the sector the key asks to quit; on the map, towers mode switches back through
			// InvertMapMode and normal mode returns to the sector. Other map modes ignore the key.
			if (AppViewModel.MainScene.Context.SectorActive)
			{
				AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("popup-exitGameConfirmation"),
						DialogResult.Yes | DialogResult.No,
						true,
						result =>
						{
							if (result == DialogResult.Yes)
							{
								Application.Quit();
							}
						});
			}
			else
			{
				GlobalMapContext context = AppViewModel.MainScene.Context.GlobalMap;

				switch (context.GlobalMapMode.Value)
				{
					case GlobalMapContext.GlobalMapStates.Towers:
						context.InvertMapMode();
						break;
					case GlobalMapContext.GlobalMapStates.Normal:
						AppViewModel.MainScene.OpenSector();
						break;
				}
			}
		}

		public enum DefaultViews
		{
			Sector,
			Map
		}
	}
}
