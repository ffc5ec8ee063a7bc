/*
 * Hosts the sector. On Awake it registers itself with MainSceneView.Modules and takes the sector
 * context from the application view model; on destroy it unregisters. A gentle disable hides the
 * panel, turns off the sector camera and disables the context while the GameObject stays active.
 * The chosen state is remembered and reapplied on enable. Start caps the camera zoom from the
 * sector size and the screen shape.
 */
using Assets.ViewModel.Base.AppViewModel;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.Views.Common;
using Assets.Views.Controls;
using Assets.Views.Controls.MainScene.Sector;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.MainScene.Sector
{
    [RequireComponent(typeof(UIPanel))]
    public class SectorView : BaseView, IGentlyDisabler
    {
        public CameraZoom SectorCamera;
        public SectorCameraDynamicConstrain CameraConstrainControl;
        public SectorBinding Sector;
        /// <summary>
        /// Margin in sector units, subtracted from each sector dimension before the zoom limit is
        /// computed.
        /// </summary>
        public float AllowedCameraGap = 200f;
        private UIPanel _sectorPanel;
        private GameObject _sectorCameraObject;

        public SectorContext Context { get; private set; }
        public bool GentlyDisabled { get; private set; }
        public sealed override bool HoldsContext { get { return false; } }

        protected UIPanel SectorPanel { get { return _sectorPanel ?? (_sectorPanel = GetComponent<UIPanel>()); } }
        protected GameObject SectorCameraObject { get { return _sectorCameraObject ?? (_sectorCameraObject = SectorCamera.gameObject); } }

        protected override void Awake()
        {
            MainSceneView.Modules.Sector = this;
            Context = AppViewModel.MainScene.Context.Sector;
            // Both this typed property and the base view's context are set before base.Awake runs.
            base.Context = Context;
            base.Awake();
        }

        protected override void OnEnabled()
        {
            // Reapplies whichever gentle state was last requested.
            if (!GentlyDisabled)
                EnableGently();
            else
                DisableGently();
        }

        public void EnableGently()
        {
            GentlyDisabled = false;
            // The flag is recorded even while inactive, and OnEnabled applies it once the object
            // is activated.
            if (!gameObject.activeSelf)
                return;

            SectorPanel.alpha = 1f;
            SectorCameraObject.SetActive(true);
            base.Context.Enable();
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            if(!gameObject.activeSelf)
                return;

            SectorPanel.alpha = 0f;
            SectorCameraObject.SetActive(false);
            base.Context.Disable();
        }

        protected void Start()
        {
            // Without a UIRoot, the reference height defaults to 1024.
            var scaler = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;

            var height = Sector.SectorSize.y;
            var width = Sector.SectorSize.x;

            var activeHeight = scaler == null ? 1024 : scaler.activeHeight;
            // Visible width in UI units at that reference height: a 16:9 screen with height 1024
            // gives about 1820.
            var allowedHeight = Screen.width / (float) Screen.height * activeHeight;

            var topLine = CameraConstrainControl.TopConstrain;
            var bottomLine = CameraConstrainControl.BottomConstrain;
            var constrainHeight = topLine - bottomLine;

            const float minLine = 0;

            // Worked example: sector 3000x2000, gap 200, constraints 100 and -100, height 1024 and
            // width 1820 give 1800/824 ≈ 2.18 by height and 2800/1820 ≈ 1.54 by width, so MaxZoom
            // becomes 1.54.
            var maxZoomByHeight = (height - AllowedCameraGap) / (activeHeight - constrainHeight);
            var maxZoomByWidth = (width - AllowedCameraGap) / (allowedHeight - minLine);


            SectorCamera.MaxZoom = Mathf.Min(maxZoomByWidth, maxZoomByHeight);
        }

        protected override void OnDestroy()
        {
            MainSceneView.Modules.Sector = null;
            base.OnDestroy();
        }
    }
}
