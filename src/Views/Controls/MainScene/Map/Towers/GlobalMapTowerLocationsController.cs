/*
 * Manages the tower markers on the global map through the shared items controller, naming each
 * view "Tower#" plus its note id whenever the view is updated.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsController : GlobalMapItemsController<GlobalMapTowerLocationView, GlobalMapTowerLocationContext>
	{
 		
		protected override void OnViewUpdated(GlobalMapTowerLocationView created, GlobalMapTowerLocationContext cx)
		{
			created.name = "Tower#" + cx.NoteId;
		}
	}
}
