/*
 * Displays the sector. During Awake it takes the sector view model from the main scene and
 * publishes its SectorBinding as the main scene's sector module until OnDestroy. EnableGently and
 * DisableGently always store a flag, but only while the object is active do they set the panel
 * alpha, toggle the sector camera object and enable or disable the context. OnEnabled re-applies
 * the stored flag when the object is activated. Start caps the camera zoom from the sector size.
 * InitMovingToTarget tweens the camera to a slot and raises OnMovingFinished.
 */
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.ViewModel.Stormfall.Controls.MainScene.Sector;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.MainScene;
using Assets.Views.Stormfall.MainScene.Sector.Building;
using System;
using UnityEngine;
using Assets.Views.Common;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Sector;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Stormfall.MainScene.Sector
{
	/// <summary>
    /// Класс представления сектора.
    /// </summary>
    [RequireComponent(typeof (UIPanel))]
    public class SectorView : BaseView, IGentlyDisabler
    {
		public CameraZoom SectorCamera;
		public SectorCameraDynamicConstrain CameraConstrainControl;
		public SectorBinding Sector;
		public DragCamera DragCamera;
		/// <summary>
		/// Passed with the camera constraints to CalculateMaxZoom in Start.
		/// </summary>
		public float AllowedCameraGap = 200;

        /// <summary>
        /// The _sector panel.
        /// </summary>
        private UIPanel _sectorPanel;
        private GameObject _sectorCameraObject;
        public event Action<GameObject> OnMovingFinished;

        public StormfallSectorContext Context { get; private set; }
        public bool GentlyDisabled { get; private set; }

		public sealed override bool HoldsContext { get { return false; } }
        /// <summary>
        /// The component is looked up once on first use and cached after that.
        /// </summary>
        protected UIPanel SectorPanel { get { return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>()); } }
        protected GameObject SectorCameraObject { get { return _sectorCameraObject ?? (_sectorCameraObject = SectorCamera.gameObject); } }

        protected override void Awake()
        {
            MainSceneView.Modules.Sector = this.Sector;
            var mainSceneContext = Assets.ViewModel.AppViewModel.MainScene.Context;
            // Because of the as-cast, Context is null when the main scene's sector is not a
            // StormfallSectorContext.
            Context = mainSceneContext.Sector as StormfallSectorContext;
            // Set before base.Awake so the context is already assigned when base initialization
            // runs.
            base.Context = Context;
            base.Awake();
        }

        protected override void OnEnabled()
        {
            if (!GentlyDisabled)
            {
                EnableGently();
            }
            else
            {
                DisableGently();
            }
        }

        public void EnableGently()
        {
            GentlyDisabled = false;
            // The flag is kept even while the object is inactive, so OnEnabled applies it later.
            if (!gameObject.activeSelf) return;
            SectorPanel.alpha = 1f;
            SectorCameraObject.SetActive(true);
            Context.Enable();
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            if (!gameObject.activeSelf) return;
            SectorPanel.alpha = 0f;
            SectorCameraObject.SetActive(false);
            Context.Disable();
        }

	    protected void Start()
	    {
            SectorCamera.MaxZoom = ScreenManager.CalculateMaxZoom(Sector.SectorSize,
                CameraConstrainControl.TopConstrain, CameraConstrainControl.BottomConstrain, AllowedCameraGap);
	    }

        protected override void OnDestroy()
        {
            MainSceneView.Modules.Sector = null;
            base.OnDestroy();
        }

	    public void InitMovingToTarget(SectorSlotPos slotPos, int slotId)
	    {
	        // Looks up the target building view before the camera moves; the result is null when
	        // no view has that slot id.
	        var targetBuilding = Sector.GetView(v => v != null && v.BaseContext.Context.Value.Slot.Value.SlotId == slotId);
	        Context.HideAllSelectors();
            // Shifts the slot position by half the sector size. For example, with a 2000 by 1000
            // sector, slot (1500, 200) becomes (500, -300).
            var newPos = new Vector3(slotPos.X - Sector.SectorSize.x/2, slotPos.Y - Sector.SectorSize.y/2);
	        DragCamera.MoveCameraWithTweener(newPos, () =>
	        {
	            Context.OnSectorMoveFinished();
                if (OnMovingFinished != null)
                {
                    // Subscribers receive the target building's game object, or null when no view
                    // matched the slot.
                    OnMovingFinished(targetBuilding == null ? null : targetBuilding.Building.gameObject);
                }
	        });
	    }
    }
}
