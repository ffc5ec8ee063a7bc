/*
 * Component on a building details prefab that holds its collider, its click and drag handlers and
 * an object to shift. UpdateOffset moves ShiftingObject to the offset SectorBuildingsHelper gives
 * for the building type and level, leaving it in place when there is none. UpdateDragCamera hands
 * the sector drag camera to every non-null draggable handler.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Views.Stormfall.MainScene.Sector;

namespace Assets.Views.Controls.MainScene.Sector.Building
{
	public class SectorBuildingDetailsComponent : MonoBehaviour
	{
		public BoxCollider Collider;
		public DragHandler ColliderClick;
		public Transform ShiftingObject;
		public PressHandler Clicker;
		public List<DragHandler> DraggableHandlers;

		protected void Start()
		{
			if (!Collider)
			{
				return;
			}
		}

		public void UpdateOffset(int typeId, int level)
		{
			if (ShiftingObject == null)
			{
				return;
			}

			var offset = SectorBuildingsHelper.GetOffset(typeId, level);
			if (offset != null)
			{
				ShiftingObject.transform.localPosition = offset.DetailsOffset;
			}
		}

		public void UpdateDragCamera(DragCamera sectorCamera)
		{
			if (DraggableHandlers != null && DraggableHandlers.Count > 0)
			{
				foreach (var handler in DraggableHandlers.Where(h => h != null))
				{
					handler.DragCamera = sectorCamera;
				}
			}
		}
	}
}
