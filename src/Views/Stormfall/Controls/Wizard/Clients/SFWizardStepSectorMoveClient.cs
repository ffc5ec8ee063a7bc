/*
 * Fits the base sector-move wizard step client to a sector view. The drag camera and the context
 * come from SectorView, and drag subscription listens to the view's moving-finished event. The
 * target is the building view whose slot id equals SlotId, and SetTarget passes it to the wizard
 * popup with its position and the sector camera's orthographic size.
 */
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.Base.Popups;
using Assets.Views.Stormfall.MainScene.Sector;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using UnityEngine;
using Assets.Views.Popups;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Sector;
using Assets.Views.Controls.MainScene.Sector.Building;

namespace Assets.Views.Stormfall.Controls.Wizard.Clients
{
    public class SFWizardStepSectorMoveClient : WizardStepSectorMoveClient
    {
        public SectorView SectorView;
        /// <summary>
        /// Slot id that OnMove matches against each building view's slot to pick TargetObject.
        /// </summary>
        public int SlotId;

        protected override DragCamera SectorDragCamera
        {
            get { return SectorView.DragCamera; }
        }

        protected override SectorContext Context
        {
            get { return SectorView.Context; }
        }

        protected void Awake()
        {
            if (SectorView == null)
            {
                throw new System.InvalidOperationException("WizardStepSectorMoveClient. SectorView required!");
            }
        }

        protected override void SubscribeDrag()
        {
            SectorView.OnMovingFinished += HandleExternalMoving;
        }

        protected override void UnsubscribeDrag()
        {
            SectorView.OnMovingFinished -= HandleExternalMoving;
        }

        protected override GameObject GetClickerObj()
        {
            // Finds the "Clicker" object as a sibling of the target under the target's parent, and
            // yields null when no such child is found.
            Transform spritesTransform = GetChildByName(TargetObject.transform.parent, "Clicker");
            return spritesTransform == null ? null : spritesTransform.gameObject;
        }

        protected override void OnMove()
        {
            // The predicate skips null views; when no view matches, TargetObject keeps its
            // previous value.
            SectorBuildingView sectorBuildingView = SectorView.Sector.GetView(v => v != null && v.BaseContext.Context.Value.Slot.Value.SlotId == SlotId);
            if (sectorBuildingView != null)
            {
                TargetObject = sectorBuildingView.gameObject;
            }
        }

        protected override void SetTarget()
        {
            WizardPopup.SetTarget(
                TargetObject,
                GetPosition(),
                SectorDragCamera.SectorCamera.orthographicSize);
        }
    }
}
