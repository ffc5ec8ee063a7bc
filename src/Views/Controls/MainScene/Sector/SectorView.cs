/*
 * Sector root view that registers itself with MainSceneView.Modules and takes the sector context
 * from the app view model. It can be hidden "gently": panel alpha goes to 0, the sector camera is
 * deactivated and the context disabled, while the GameObject stays active. The gentle state is
 * stored even when the object is inactive and is reapplied in OnEnabled. Start derives the
 * camera's maximum zoom from the sector size, the UI root height, the screen aspect and the camera
 * constraint range.
 */
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.MainScene.Sector;
using Assets.Views.Common;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Controls.MainScene.Sector
{
    [RequireComponent(typeof(UIPanel))]
    public class SectorView : BaseView, IGentlyDisabler
    {
        public CameraZoom SectorCamera;
        public SectorCameraDynamicConstrain CameraConstrainControl;
        public SectorBinding Sector;
        private UIPanel _sectorPanel;
        private GameObject _sectorCameraObject;

        public float AllowedCameraGap = 200.0f;

        /// <summary>
        /// Set in Awake before base.Awake runs, so the base view sees the context.
        /// </summary>
        public SectorContext Context { get; private set; }

        /// <summary>
        /// The camera drag of the sector, held by its binding.
        /// </summary>
        public DragCamera DragCamera
        {
            get { return Sector == null ? null : Sector.SectorDragCamera; }
        }

        /// <summary>
        /// Stored state; OnEnabled applies it each time the view is enabled.
        /// </summary>
        public bool GentlyDisabled { get; private set; }

        public sealed override bool HoldsContext
        {
            get { return false; }
        }

        protected UIPanel SectorPanel
        {
            // Resolved on first use and cached.
            get { return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>()); }
        }

        protected GameObject SectorCameraObject
        {
            get { return _sectorCameraObject ?? (_sectorCameraObject = SectorCamera.gameObject); }
        }

        protected override void Awake()
        {
            MainSceneView.Modules.Sector = this;
            base.Context = Context = Assets.ViewModel.AppViewModel.MainScene.Context.Sector;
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
            // The flag is set before the active check so an inactive view applies it when enabled
            // again.
            GentlyDisabled = false;

            if (!gameObject.activeSelf)
            {
                return;
            }

            SectorPanel.alpha = 1.0f;
            SectorCameraObject.SetActive(true);
            base.Context.Enable();
        }

        public void DisableGently()
        {
            // Sets the flag first for the same reason as EnableGently.
            GentlyDisabled = true;

            if (!gameObject.activeSelf)
            {
                return;
            }

            SectorPanel.alpha = 0.0f;
            SectorCameraObject.SetActive(false);
            base.Context.Disable();
        }

        protected void Start()
        {
            var root = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
            var sectorHeight = Sector.SectorSize.y;
            var sectorWidth = Sector.SectorSize.x;
            // Falls back to 1024 when no UIRoot exists.
            var rootHeight = root == null ? 1024 : root.activeHeight;
            // Width in UI units follows the screen aspect; a 16:9 screen with height 1024 gives
            // about 1820.
            var rootWidhth = (float)Screen.width / Screen.height * rootHeight;
            // With the default constraints, 300 - (-300) gives 600 units of vertical camera
            // travel.
            var maxCameraBottomDelta = CameraConstrainControl.TopConstrain - CameraConstrainControl.BottomConstrain;
            var maxCameraLeftDelta = 0;
            var zoomByHeight = (sectorHeight - AllowedCameraGap) / (rootHeight - maxCameraBottomDelta);
            // For a 2048×1536 sector, gap 200, root 1024×1820 and the default constraints, height
            // gives 1336/424 ≈ 3.15 and width gives 1848/1820 ≈ 1.02. The smaller value, about
            // 1.02, becomes MaxZoom.
            var zoomByWidth = (sectorWidth - AllowedCameraGap) / (rootWidhth - maxCameraLeftDelta);
            SectorCamera.MaxZoom = Mathf.Min(zoomByWidth, zoomByHeight);
        }

        protected override void OnDestroy()
        {
            MainSceneView.Modules.Sector = null;
            base.OnDestroy();
        }
    }
}
