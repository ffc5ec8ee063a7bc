/*
 * Asset bundle loader that is set up and torn down through Initialize and Uninitialize, localized
 * by SetLocale, loaded with a progress event, and polled through Progress; two events carry an
 * Exception argument.
 */
using System;
using System.Globalization;

using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Bundles {
  public interface IBundleManager {
    event Action<Exception> RequiredDownloadingStarted;
    event Action<Exception> RequiredLoaded;

    void Initialize();

    void Uninitialize();

    void SetLocale(CultureInfo culture);

    void Load(GlobalEventGameLoadingProgress progressEvent);

    float Progress { get; }
  }
}
