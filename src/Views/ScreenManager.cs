using UnityEngine;
using Assets.Model;
using Assets.Model.Gameplay.Users;

namespace Assets.Views
{
    /// <summary>
    /// Decides whether the device can run the interface in HD. The screen size is read on each
    /// level load; the user's choice is read from settings and takes effect on the next start.
    /// </summary>
    public class ScreenManager
    {
        /// <summary>
        /// Screens whose shorter side is below this many pixels only run in SD.
        /// </summary>
        private const int HdMinShortSide = 1080;

        private int _shortSide = -1;

        public bool IsHdModeSupported
        {
            get
            {
                if (_shortSide < 0)
                    OnLevelWasLoaded();
                return _shortSide >= HdMinShortSide;
            }
        }

        public bool IsHdModeSwitchable
        {
            get { return IsHdModeSupported; }
        }

        /// <summary>
        /// On by default where HD is supported, until the user turns it off.
        /// </summary>
        public bool IsHdModeEnabled
        {
            get { return IsHdModeSupported && AppModel.Settings.HdModeEnabled != SettingState.Disabled; }
        }

        public void OnLevelWasLoaded()
        {
            _shortSide = Mathf.Min(Screen.width, Screen.height);
        }

        /// <summary>
        /// The largest zoom at which the view, less the anchor range, still fits inside the sector
        /// minus allowedGap on each axis; the smaller axis wins.
        /// </summary>
        public static float CalculateMaxZoom(Vector2 sectorSize, float topConstrain, float bottomConstrain, float allowedGap)
        {
            var root = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
            // Falls back to 1024 when there is no UIRoot. Width comes from the screen aspect, so
            // 16:9 with height 1024 gives about 1820.
            var rootHeight = root == null ? 1024 : root.activeHeight;
            var rootWidth = (float)Screen.width / Screen.height * rootHeight;
            var maxCameraBottomDelta = topConstrain - bottomConstrain;
            var zoomByHeight = (sectorSize.y - allowedGap) / (rootHeight - maxCameraBottomDelta);
            var zoomByWidth = (sectorSize.x - allowedGap) / rootWidth;
            return Mathf.Min(zoomByWidth, zoomByHeight);
        }
    }
}
