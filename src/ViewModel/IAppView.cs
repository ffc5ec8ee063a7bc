/*
 * App view that reports HD mode support and state, and switches scenes after a delay with a load
 * callback.
 */
using System;
using Assets.Views.Common;
using Assets.ViewModel.Base;

namespace Assets.ViewModel
{
    public interface IAppView
    {
        bool IsHdModeSupported { get; }

        bool IsHdModeSwitchable { get; }

        bool IsHdModeEnabled { get; }

        void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded);
    }
}
