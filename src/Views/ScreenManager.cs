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
    }
}
