/*
 * App-level view services: HD mode flags, delayed scene switching with a loaded callback, bundle
 * and resource managers, and localizer setup from initial key-value pairs.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Base.Common;
using Assets.ViewModel.Base.Common.Bundles;

namespace Assets.ViewModel.Base {
  public interface IAppView {
    bool IsHdModeSupported { get; }
    bool IsHdModeSwitchable { get; }
    bool IsHdModeEnabled { get; }

    void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded);

    IBundleManager Bundles { get; }
    IResourceManager ResourceManager { get; }

    void InitLocalizer(Dictionary<string, string> initialKeysValues);
  }
}
