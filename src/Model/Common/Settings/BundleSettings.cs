/*
 * A plain holder for one UnityBundleManifest value, with no logic.
 */
using Assets.Model.Gameplay.Login;

namespace Assets.Model.Common.Settings
{
    public class BundleSettings
    {
        public UnityBundleManifest Manifest;
    }
}
