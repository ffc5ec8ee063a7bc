/*
 * Places a single tower marker on the global map and scrolls the map to it when clicked. Placement
 * is recomputed whenever the map mode or the tower's position changes, passing 10 in tower mode
 * and 300 otherwise.
 */
using Assets.ViewModel;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationView : GlobalMapItemView<GlobalMapTowerLocationContext>
	{
		public DragHandler TowersImageClickHandler;
		public DragHandler TowersClanImageClickHandler;

		private bool IsTowersMode
		{
			get { return AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Value == GlobalMapContext.GlobalMapStates.Towers; }
		}

		protected override void Start()
		{
			base.Start();
			InitClickHandler(TowersImageClickHandler);
			InitClickHandler(TowersClanImageClickHandler);
		}

		protected override void Bind()
		{
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange += GlobalMapStateOnChange;
			Context.Position.OnChange += GlobalMapStateOnChange;
			// Runs once right away so the marker is placed before any change fires.
			GlobalMapStateOnChange();
		}

		protected override void Unbind()
		{
			AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.OnChange -= GlobalMapStateOnChange;
			Context.Position.OnChange -= GlobalMapStateOnChange;
		}

		private void GlobalMapStateOnChange()
		{
			if (Context == null) {
				return;
			}
			UpdatePosition(Context.Position, IsTowersMode ? 10 : 300);
		}

		protected override void ImageClickHandlerOnClickEvent()
		{
			if (Context == null) {
				return;
			}
			// Uses the same mode factor as placement, so the scroll view moves to where the marker
			// was drawn.
			Vector3 pos = GlobalMapScrollViewController.MapPosToScrollViewPosition(Context.Position, IsTowersMode ? 10 : 300);
			Context.OpenMenu();
			Controller.MoveScrollViewToPos(pos, Vector3.zero);
		}
	}
}
