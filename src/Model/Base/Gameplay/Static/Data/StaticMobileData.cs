/*
 * Holds localized release notes and the store URL string, read from short JSON keys.
 */
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticMobileData
    {
        #region serialization
    
        [Json("r")]
        public LocalizedText[] ReleaseNotes;

        [Json("s")]
        public string AppStoreUrl;
    
        #endregion
    }
}
